using System;
using System.Collections.Generic;
using System.Drawing;
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing.Commands;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.Drawing
{
    /// <summary>
    /// What the front end draws an activity through. It asks GetAtomsToRender for the render data
    /// of what changed, tells RenderingComplete when that is on screen, and polls AppIdle. The
    /// other way, commands (hover, selection, video and the like) and redraw requests reach it
    /// through CommandReceived; a redraw request carries no command, only Draw or ForceDraw.
    /// </summary>
    [RubiconObjectProxyable]
    public class ActivityDrawingSurfaceInterface : IAtomCommander, IDisposable
    {
        private readonly MainWindowHostBase _mainWindowHost;
        private readonly HashSet<string> _renderedAtoms = new HashSet<string>();
        private readonly List<AtomRenderData> _handedOut = new List<AtomRenderData>();

        public ActivityDrawingSurfaceInterface(MainWindowHostBase mainWindowHost)
        {
            _mainWindowHost = mainWindowHost;
            CommandReceived = RubiconEventBuilder.Instance.Create<AtomRendererCommandEvent>();
        }

        public IRubiconEvent<AtomRendererCommandEvent> CommandReceived { get; set; }

        public void OnMainWindowCreated()
        {
            _renderedAtoms.Clear();
            _mainWindowHost.RedrawNeeded = () =>
                CommandReceived.RaiseAsync(new AtomRendererCommandEvent(null, RendererCommandOptions.Draw));
            _mainWindowHost.RedrawNow = () =>
                CommandReceived.RaiseSync(new AtomRendererCommandEvent(null, RendererCommandOptions.ForceDraw | RendererCommandOptions.Synchronous));
            // The activity fills the window whose layout the front end gives the input side.
            Input.InputManagerFactory.Instance().OnSizeChanged += OnWindowSizeChanged;
            OnWindowSizeChanged(null, EventArgs.Empty);
        }

        private void OnWindowSizeChanged(object sender, EventArgs e)
        {
            _mainWindowHost.OnSizeChange(Input.InputManagerFactory.Instance().Bounds.Size);
        }

        /// <summary>
        /// The render data of the atoms to draw now. hasChildren tells whether the front end still
        /// holds what it drew before; without it the whole window is drawn again.
        /// </summary>
        public List<AtomRenderData> GetAtomsToRender(bool hasChildren)
        {
            if (_mainWindowHost.MainWindow == null)
            {
                return new List<AtomRenderData>();
            }

            if (!hasChildren)
            {
                _renderedAtoms.Clear();
            }

            List<AtomRenderData> updates = _mainWindowHost.Update(!hasChildren, _renderedAtoms);
            foreach (var renderData in updates)
            {
                if (renderData.Visible)
                    _renderedAtoms.Add(renderData.AtomId);
                else
                    _renderedAtoms.Remove(renderData.AtomId);
            }

            _handedOut.AddRange(updates);
            return updates;
        }

        /// <summary>
        /// The front end has drawn what it was given, so the images its shapes hold are let go.
        /// </summary>
        public void RenderingComplete(int renderTime)
        {
            _handedOut.ForEach(r => r.Dispose());
            _handedOut.Clear();
        }

        /// <summary>
        /// Runs the window's idle work (scripts, animations); true when something is left to draw.
        /// </summary>
        public bool AppIdle(int elapsed)
        {
            return _mainWindowHost.OnIdle() | _mainWindowHost.GetInvalidateRect() != Rectangle.Empty;
        }

        public void SendCommandAsync(IAtomRendererCommand command)
        {
            CommandReceived.RaiseAsync(new AtomRendererCommandEvent(command, RendererCommandOptions.None));
        }

        public TReturn SendCommandSync<TReturn>(IAtomRendererCommand<TReturn> command)
        {
            CommandReceived.RaiseSync(new AtomRendererCommandEvent(command, RendererCommandOptions.Synchronous));
            return command.Result;
        }

        public void Dispose()
        {
            Input.InputManagerFactory.Instance().OnSizeChanged -= OnWindowSizeChanged;
            _mainWindowHost.RedrawNeeded = null;
            _mainWindowHost.RedrawNow = null;
            RenderingComplete(0);
        }
    }
}

using System;
using System.Drawing;
using ProjectSys;
using PelteMex.AppManager;
using PelteMex.AseCore.Engine;
using PelteMex.Atom;
using PelteMex.Rubicon.Drawing.AtomRenderers.RenderData;
using PelteMex.Rubicon.Drawing;
using ATOM = PelteMex.Atom;
using PelteMex.Rubicon.Rubicon;

namespace PelteMex.Rubicon.AppManager {
  /// <summary>
  /// Hosts a MainWindow that holds at most one embedded Atom.
  /// </summary>
  public class AtomMainWindowHost : MainWindowHostBase {
    private ATOM.Atom _atom;

    public AtomMainWindowHost(AppMngr appMngr, ITextMeasurementService textMeasurementService)
      : base(appMngr) {
      // The hosted atom is used, not designed: a message window in play mode takes focus only so.
      Mode = ApplicationMode.Use;
      // Create AtomDC & MainWindow & set the input target
      MainDC = new AtomDC(textMeasurementService);
      MainWindow = new ATOM.MainWindow(_appMngr, null, this, MainDC);
      _inputHandler.SetTarget(MainWindow, MainWindow);
    }

    /// <summary>
    /// Returns false for a null atom, or if an atom is already hosted. A second atom is never
    /// accepted.
    /// </summary>
    public bool SetHostedAtom(ATOM.Atom atom) {
      if (atom == null || _atom != null) {
        return false;
      }

      // The MainWindow is actually just a container for the sole "hosted" Atom
      // During a dump this Atom is embedded within a container that has arbritray screen coordinates
      // So the first thing to do is reset the screen coordinates
      Rectangle rect = atom.BoundingBox;
      rect.X = rect.Y = 0;
      atom.BoundingBox = rect;

      // Now add it to the MainWindow and we're done
      MainWindow.AddChild(atom);
      _atom = atom;

      return true;
    }

    /// <summary>
    /// Work is done only when the size really changes. A size change resizes the hosted atom and
    /// repaints everything.
    /// </summary>
    public override void OnSizeChange(Size size) {
      Rectangle rect = new Rectangle(Point.Empty, size);
      Bounds = rect;
      if (MainWindow.BoundingBox != rect) {
        MainWindow.BoundingBox = rect;
        if (_atom != null) {
          _atom.Resize(MainWindow.BoundingBox.Width, MainWindow.BoundingBox.Height);
        }
        Invalidate(AtomDC.InvalidateAll);
      }
    }

    /// <summary>
    /// Assumes an atom has been hosted, since _atom is read without a null check.
    /// </summary>
    public override PageLayout GetPageLayout(DesignManager designManager) {
      return new PageLayout((AtomRect)_atom.BoundingBox, (AtomRect)_atom.ScreenRect);
    }

    // Called sometimes by the Window's WndProc when no message is pending
    public override bool OnIdle() {
      if (MainWindow == null) {
        return false;
      }

      // First deal with AseScripting
      MpsContext projContext = MainWindow.ProjectContext;
      // While scripts run in Use mode, Update is repeated until it stops reporting Sleeping. True
      // is returned, and animation updates are skipped for this pass.
      if ((Mode == ApplicationMode.Use) && projContext.IsRunning) {
        AseUpdateResult res;
        do {
          res = projContext.Update();
        } while (res == AseUpdateResult.Sleeping);

        return true;
      }

      // Next update the animations (Page switch, scroll & drags, etc)
      if (MainWindow != null) {
        MainWindow.Update(Environment.TickCount);
      }

      return false;
    }
  }
}

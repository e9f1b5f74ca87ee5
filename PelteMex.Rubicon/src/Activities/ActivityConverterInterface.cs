/*
 * Forwards activity conversion requests to the atlas port, handing it the app manager, the project
 * manager's root project and this object's two events so the port can report progress and
 * completion. Cancelling goes straight to the port, and Dispose only detaches the event
 * subscribers.
 */
using PelteMex.Rubicon.AppManager;
using PelteMex.Rubicon.Rubicon;

using ProjectSys;

namespace PelteMex.Rubicon.Activities
{
    [RubiconObjectProxyable]
    public class ActivityConverterInterface
    {
        private AppMngr _appMngr;

        private MpsManager _manager;

        private IAtlasPort _atlasPort;

        public event ConvertActivityProgressHandler ConvertActivityProgress;

        public event ConvertActivityCompletionHandler ConvertActivityCompletion;

        public ActivityConverterInterface(AppMngr appMngr, MpsManager manager, IAtlasPort atlasPort)
        {
            _appMngr = appMngr;
            _manager = manager;
            _atlasPort = atlasPort;
        }

        public void ConvertActivity(string file)
        {
            // The events are passed as delegate values at call time, so handlers subscribed after
            // this call are not seen by the conversion already started.
            _atlasPort.ConvertActivity(file, _appMngr, _manager.RootProject, ConvertActivityProgress, ConvertActivityCompletion);
        }

        public void CancelConvertActivity()
        {
            _atlasPort.Cancel();
        }

        public void Dispose()
        {
            ConvertActivityProgress = null;
            ConvertActivityCompletion = null;
        }
    }
}

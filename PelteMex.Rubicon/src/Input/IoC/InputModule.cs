/*
 * Creates one mouse state tracker and one keyboard state tracker and registers each as a singleton
 * instance. It then hands the static mouse and key state classes getters that close over those
 * same objects, so static reads return what the container's trackers hold.
 */
using Autofac;
using AtlasCore.Refactor;
using PelteMex.AtlasCore.Base.RubiconRefactorInterfaces;

namespace PelteMex.Rubicon.Input.IoC
{
    public class InputModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            var mouseStateTracker = new MouseStateTracker();
            builder.RegisterInstance(mouseStateTracker)
                .As<IMouseStateTracker>()
                .SingleInstance();

            // The lambdas capture the tracker instance itself, so each static getter reads the
            // current Position and MouseButtons at call time.
            global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMousePositionGetter(() => { return mouseStateTracker.Position; });
            global::AtlasCore.Refactor.RubiconRefactorInterfaces.MouseState.SetMouseButtonsGetter(() => { return mouseStateTracker.MouseButtons; });

            var keyboardStateTracker = new KeyboardStateTracker();
            builder.RegisterInstance(keyboardStateTracker)
                .As<IKeyboardStateTracker>()
                .SingleInstance();

            global::AtlasCore.Base.RubiconRefactorInterfaces.KeyState.SetModiferKeysGetting(() => { return keyboardStateTracker.ModifierKeys; });

            // InputManager resolves both as itself and as IInputCommander, as the one instance the
            // factory makes.
            builder.RegisterInstance(InputManagerFactory.Instance()).AsSelf().As<PelteMex.Rubicon.IInputCommander>();
        }
    }
}

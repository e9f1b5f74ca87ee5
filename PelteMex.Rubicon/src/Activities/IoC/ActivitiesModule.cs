/*
 * Registers the activity services with Autofac. Every type except AsyncTaskTracker keeps the
 * default lifetime, so each resolve makes a new instance.
 */
using Autofac;
using PelteMex.Rubicon.Activities.ActivityBrowser;
using PelteMex.Rubicon.Activities.Helpers;
using PelteMex.Rubicon.Activities.Variables;
using PelteMex.Rubicon.AtomScripts;
using PelteMex.Rubicon.Infrastructure;

namespace PelteMex.Rubicon.Activities.IoC
{
    /// <summary>
    /// The activity helpers and interfaces. Those that need the open activity (its manager,
    /// context, window host) are resolved from the scope ActivityManager begins for it.
    /// </summary>
    public class ActivitiesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Registered by its own type only, so it is resolved as ActivityManager rather than
            // through an interface.
            builder.RegisterType<ActivityManager>().AsSelf();
            builder.RegisterType<ActivityCreator>().As<IActivityCreator>();
            builder.RegisterType<ActivityTreeNodeBuilder>().As<IActivityTreeNodeBuilder>();
            builder.RegisterType<ActivityHelper>().As<IActivityHelper>();
            builder.RegisterType<ActivityLoader>().As<IActivityLoader>();
            builder.RegisterType<ProjectImporter>().As<IProjectImporter>();
            builder.RegisterType<PageRecordService>().As<IPageRecordService>();
            builder.RegisterType<ProjectRecordService>().As<IProjectRecordService>();
            builder.RegisterType<ActivityCompactor>().As<IActivityCompactor>();
            builder.RegisterType<VariableAccessor>().As<IVariableAccessor>();
            // These two proxyable classes are registered as themselves and get their MpsContext
            // and other arguments when resolved.
            builder.RegisterType<ProjectVariableInterface>();
            builder.RegisterType<AtomScriptInterface>();
            // One tracker is kept for the whole container and shared by every scope.
            builder.RegisterType<AsyncTaskTracker>().As<IAsyncTaskTracker>().SingleInstance();
        }
    }
}

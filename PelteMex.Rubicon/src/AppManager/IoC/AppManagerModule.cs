/*
 * Autofac module that builds the app manager and its UI once from services the builder holds, and
 * registers them as single instances. It also registers whichever parts the app manager exposes,
 * such as the design manager, template cache, script function table and design tools. It registers
 * nothing when the builder says UI services are not wanted. Services that exist only after the
 * container is built are wired in afterwards by a build callback.
 */
using System;

using Autofac;

using AtlasCore.Refactor.RubiconRefactorInterfaces;

using PelteMex.AppManager;
using PelteMex.AseCore.Base;
using PelteMex.AseCore.Engine;
using PelteMex.AtlasCore.NetStandard.LWData;
using PelteMex.AtlasCore.NetStandard.Media;
using PelteMex.AtlasCore.NetStandard.RubiconRefactorInterfaces;
using PelteMex.Interfaces;
using PelteMex.LWData;
using PelteMex.Prediction;
using PelteMex.Rubicon.Rubicon;
using PelteMex.Rubicon.Infrastructure;
using PelteMex.Rubicon.Infrastructure.IoC;

namespace PelteMex.Rubicon.AppManager.IoC
{
    public class AppManagerModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // Without UI services the module returns before touching the builder, so none of the
            // types below can be resolved from the container.
            if (!builder.GetRegisterUiServices())
            {
                return;
            }

            // Counts as running in the IDE when a debugger is attached or the builder reports a
            // dev directory.
            bool isInIde = System.Diagnostics.Debugger.IsAttached || builder.GetIsInDevDirectory();

            Action<string> progressReporter = builder.GetProgressReporter();

            IFilePathService filePathService = builder.GetFilePathService();
            IUserSettingsProvider userSettingsProvider = builder.GetUserSettingsProvider();
            IMediaServiceManager mediaServiceManager = builder.GetMediaServiceManager();
            ProductType productType = builder.GetProductType();
            IPerfEventHandler perfEventService = builder.GetPerfEventService();
            IQuerySymbolService querySymbolService = builder.GetQuerySymbolService();
            IPredictionService predictionService = builder.GetPredictionService();
            IQueryFileService queryFileService = builder.GetQueryFileService();

            // Created first because AppMngr takes it as its first constructor argument; it is
            // registered both as itself and as IAppManagerUI.
            var appManagerUI = new AppManagerUI(
                filePathService,
                querySymbolService,
                queryFileService);

            builder
                .RegisterInstance(appManagerUI)
                .AsSelf()
                .As<IAppManagerUI>()
                .SingleInstance();

            AppMngr appManager = new AppMngr(
                appManagerUI,
                filePathService,
                userSettingsProvider,
                progressReporter,
                mediaServiceManager,
                predictionService,
                productType,
                new IPerfEventHandler[]
                {
                    perfEventService
                },
                isInIde,
                builder.GetIsInTestBuild());

            builder
                .RegisterInstance(appManager)
                .AsSelf()
                .As<IAppMngr>()
                .SingleInstance();

            // DesignManager, TemplateCache and ScriptEngine may be null, so each is registered
            // only when present; resolving an unregistered one from the container fails.
            if (appManager.DesignManager != null)
            {
                builder
                    .RegisterInstance(appManager.DesignManager)
                    .AsSelf()
                    .SingleInstance();
            }

            if (appManager.TemplateCache != null)
            {
                builder
                    .RegisterInstance(appManager.TemplateCache)
                    .AsSelf()
                    .SingleInstance();
            }

            if (appManager.ScriptEngine != null)
            {
                // The cast assumes the script engine is an AseEngine; any other implementation
                // throws InvalidCastException here.
                builder
                    .RegisterInstance(((AseEngine)appManager.ScriptEngine).FunctionTable)
                    .As<IAseFunctionInfoStore>()
                    .SingleInstance();
            }

            // Each tool is registered as itself, as DesignTool and keyed by its ToolList key, so a
            // consumer can resolve one tool by key or all of them through IEnumerable<DesignTool>.
            if (appManager.DesignManager != null)
                foreach (var toolPair in appManager.DesignManager.ToolList)
                {
                    builder.RegisterInstance(toolPair.Value)
                        .AsSelf()
                        .As<DesignTool>()
                        .Keyed<DesignTool>(toolPair.Key)
                        .SingleInstance();
                }

            // Registered by type, so the container builds it on first resolution and the build
            // callback below can fetch it.
            builder.RegisterType<SymbolDownloadService>().AsSelf().SingleInstance();

            builder.RegisterBuildCallback(container =>
            {
                // Some services depend on constructing the container to resolve
                // instances of other services. Therefore we cannot set them via
                // the ctor argument above as the instances do not exist yet, but
                // we can do so after the container has been constructed.
                if (container.TryResolve(out IMessageBoxService messageBoxService))
                {
                    ((AppManagerUI.IAppManagerUiRegistration)appManager.AppUI).InjectServices(messageBoxService);
                }

                // The query symbol service from the builder may be null, so it is checked before
                // any symbol download service is injected.
                if (querySymbolService != null && container.TryResolve(out SymbolDownloadService symbolDownloadService))
                {
                    querySymbolService.InjectServices(symbolDownloadService);
                }

                // Each injection in this callback happens only when the service resolves; a
                // missing registration is skipped without error.
                if (container.TryResolve(out ILauncherService launcherService))
                {
                    LauncherService.SetInstance(launcherService);
                }
            });
        }
    }
}

/*
 * Ninject bindings for usage reporting. IUsageReporter is resolved through
 * UsageReportingService.GetUsageReporter, so the notifications hub must be set before the first
 * resolve outside design time. The persister is a singleton so its in-memory usage map is shared,
 * while the store is bound without a scope.
 */
using Ninject.Modules;
using ZalriLio.SQLPrompt.UsageReporting.UsageData;
using ZalriLio.SQLPrompt.UsageReporting.UsageData.Capabilities;
using IUsageReporter = ZalriLio.SQLPrompt.UsageReporting.UsageData.Reporting.IUsageReporter;

namespace ZalriLio.SQLPrompt.UsageReporting
{
    public sealed class UsageReportingModule : NinjectModule
    {
        public override void Load()
        {
            Bind<IUsageReporter>().ToMethod(context => UsageReportingService.GetUsageReporter()).InSingletonScope();

	        Bind<ICapabilityUsageStore>().To<CapabilityUsageStore>();
	        Bind<ICapabilityUsagePersister>().To<CapabilityUsagePersister>().InSingletonScope();
        }
    }
}

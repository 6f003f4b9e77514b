/*
 * Pushed by the service to subscribed clients, one-way, so it never waits for them.
 */
namespace PackageAdvicesWpfLib.PAServiceRef
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using PackageAdvicesService.Entities;

    public interface IPAServiceCallback
    {
        [OperationContract(IsOneWay = true)]
        void OnShowTips(List<FindAdviceResult> tips);
    }
}

namespace PackageAdvicesWpfLib.PAServiceRef
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using PackageAdvicesService.Entities;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.ServiceModel", "4.0.0.0")]
    public class PAServiceClient : DuplexClientBase<IPAService>, IPAService
    {

        public PAServiceClient(InstanceContext callbackInstance) :
            base(callbackInstance)
        {
        }
        
        public PAServiceClient(InstanceContext callbackInstance, string endpointConfigurationName) :
            base(callbackInstance, endpointConfigurationName)
        {
        }
        
        public PAServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, string remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public PAServiceClient(InstanceContext callbackInstance, string endpointConfigurationName, EndpointAddress remoteAddress) :
            base(callbackInstance, endpointConfigurationName, remoteAddress)
        {
        }
        
        public PAServiceClient(InstanceContext callbackInstance, System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) :
            base(callbackInstance, binding, remoteAddress)
        {
        }

        public List<FindAdviceResult> ShowMsiTableTips(string accessToken, string refreshToken, 
                                                       UserAccountType accountType, 
                                                       string applicationCode, List<string> msiTableNameList)
        {
            return this.Channel.ShowMsiTableTips(accessToken,
                                                 refreshToken,
                                                 accountType,
                                                 applicationCode,
                                                 msiTableNameList);
        }

        public FindAdviceResult GetNotModaratedTableTips(string accessToken,
                                                         string refreshToken, 
                                                         UserAccountType accountType,
                                                         string applicationCode)
        {
            return this.Channel.GetNotModaratedTableTips(accessToken, refreshToken, accountType, applicationCode);
        }

        public bool SubmitTableAdvice(string accessToken, string refreshToken,
                                      UserAccountType accountType,
                                      string applicationCode, List<string> msiTableNameList,
                                      Advice advice)
        {
            return Channel.SubmitTableAdvice(accessToken, refreshToken, accountType, applicationCode, msiTableNameList, advice);
        }

        public bool ApproveTableAdvice(string accessToken, string refreshToken,
                                        UserAccountType accountType, 
                                        string applicationCode, Advice advice)
        {
            return Channel.ApproveTableAdvice(accessToken, refreshToken, accountType, applicationCode, advice);
        }

        public List<MsiTable> GetMsiTables(string accessToken, string refreshToken, UserAccountType accountType)
        {
            return Channel.GetMsiTables(accessToken, refreshToken, accountType);
        }

        public Permissions GetUserPermissions(string accessToken, string refreshToken, UserAccountType accountType)
        {
            return Channel.GetUserPermissions(accessToken, refreshToken, accountType);
        }

        public bool Subscribe()
        {
            return Channel.Subscribe();
        }

        public bool Unsubscribe()
        {
            return Channel.Unsubscribe();
        }

        public string Ping(string name)
        {
            return Channel.Ping(name);
        }
    }
}

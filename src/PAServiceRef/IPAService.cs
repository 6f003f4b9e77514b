/*
 * WCF contract for the advice service, with a duplex callback through which tips are pushed. Most
 * operations carry the user's access and refresh tokens and account type, so rights are settled on
 * every call rather than by a sign-in on the channel. Subscribe and Unsubscribe take no arguments,
 * so the service can tell subscribers apart only by the channel they call on.
 */
namespace PackageAdvicesWpfLib.PAServiceRef
{
    using System.Collections.Generic;
    using System.ServiceModel;
    using PackageAdvicesService.Entities;

    /// <summary>
    /// ConfigurationName is the contract name that endpoint entries in the config file must match;
    /// the callback contract means any binding used for it has to support duplex.
    /// </summary>
    [ServiceContract(ConfigurationName = "PAServiceRef.IPAService", CallbackContract = typeof(IPAServiceCallback))]
    public interface IPAService
    {
        [OperationContract]
        List<FindAdviceResult> ShowMsiTableTips(string accessToken, string refreshToken, UserAccountType accountType,
                                                string applicationCode, List<string> msiTableNameList);

        [OperationContract]
        FindAdviceResult GetNotModaratedTableTips(string accessToken, string refreshToken, UserAccountType accountType,
                                                  string applicationCode);

        [OperationContract]
        bool SubmitTableAdvice(string accessToken, string refreshToken, UserAccountType accountType,
                               string applicationCode, List<string> msiTableNameList, Advice advice);

        [OperationContract]
        bool ApproveTableAdvice(string accessToken, string refreshToken, UserAccountType accountType,
                                string applicationCode, Advice advice);

        [OperationContract]
        List<MsiTable> GetMsiTables(string accessToken, string refreshToken, UserAccountType accountType);

        [OperationContract]
        Permissions GetUserPermissions(string accessToken, string refreshToken, UserAccountType accountType);

        [OperationContract]
        bool Subscribe();

        [OperationContract]
        bool Unsubscribe();

        [OperationContract]
        string Ping(string name);
    }
}

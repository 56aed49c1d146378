using System.Security.Principal;
using System.ServiceModel;

namespace CalneVio.Common.Utils
{
    /// <summary>
    /// Admits a call to a service of WcfUriBuilder only when Windows authenticates it as the user whose program hosts the service.
    /// </summary>
    public class SameUserAuthorization : ServiceAuthorizationManager
    {
        protected override bool CheckAccessCore(OperationContext operationContext)
        {
            ServiceSecurityContext context = operationContext.ServiceSecurityContext;
            WindowsIdentity caller = context == null ? null : context.WindowsIdentity;
            return caller != null && caller.User != null && caller.User.Equals(WindowsIdentity.GetCurrent().User);
        }
    }
}

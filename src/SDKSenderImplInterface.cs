/// <summary>
/// Routes login, user centre, payment, logout, state, parameter and command requests through one
/// implementation kept in a static field, so callers need no null checks of their own. Until
/// SetSenderImpl installs an implementation, queries return an empty string, false or -1, and
/// commands do nothing. Subclasses of the abstract base must supply type, init, login and pay,
/// while the other members default to empty strings, no-ops or a login state of 1.
/// </summary>
public static class SDKSender
{
   /// <summary>
   /// Null means no implementation is installed, and passing null to SetSenderImpl switches every
   /// call back to its default.
   /// </summary>
   private static SDKSenderImplInterface senderImpl = null;

   public static void SetSenderImpl(SDKSenderImplInterface impl)
   { 
       senderImpl = impl;
   }

   /// <summary>
   /// True as soon as any implementation is set, even before InitSDK has run or succeeded.
   /// </summary>
   public static bool IsLoginBySDK()
   {
       return (null != senderImpl);      
   }
   public static string GetSDKType()
   {
       if (senderImpl == null)
       {
           return string.Empty;
       }
       return senderImpl.GetSDKType();
   }
   public static string GetSDKUserCenterImage()
   {
       if (senderImpl == null)
       {
           return string.Empty;
       }
       return senderImpl.GetSDKUserCenterImage();
   }
   public static bool InitSDK()
   {
       if (senderImpl == null)
       {
           return false;
       }
       return senderImpl.InitSDK();
   }
   public static void ShowLogin()
   {
       if (senderImpl == null)
       {
           return;
       }
       // BeforeLogin runs first and only when an implementation exists, so it is skipped along
       // with the login itself.
       SDKReceiver.BeforeLogin();
       senderImpl.ShowLogin();
   }
   public static void ShowUserCenter()
   {
       if (senderImpl == null)
       {
           return;
       }
       senderImpl.ShowUserCenter();
   }
   public static void ShowPay(double paramPrice, string paramBillNo, string paramBillTitle, string paramRoleId, int paramZoneId)
   {
       if (senderImpl == null)
       {
           return;
       }
       senderImpl.ShowPay(paramPrice, paramBillNo, paramBillTitle, paramRoleId, paramZoneId);
   }
   public static void Logout()
   {
       if (senderImpl == null)
       {
           return;
       }
       senderImpl.Logout();
   }
   public static int GetLoginState()
   {
       if (senderImpl == null)
       {
           // -1 differs from the base default of 1, so callers can tell a missing implementation
           // from one that doesn't override GetLoginState.
           return -1;
       }
       return senderImpl.GetLoginState();
   }
   public static string GetSDKParam(string paramType)
   {
       if (senderImpl == null)
       {
           return string.Empty;
       }
       return senderImpl.GetSDKParam(paramType);
   }

   public static void SendSDKCommand(string command, string param)
   {
       if (senderImpl == null)
       {
           return;
       }
       senderImpl.SendSDKCommand(command, param);
   }
}

public abstract class SDKSenderImplInterface
{
   #region need override methods

   public abstract string GetSDKType();
   public abstract bool InitSDK();
   public abstract void ShowLogin();
   public abstract void ShowPay(double paramPrice, string paramBillNo, string paramBillTitle, string paramRoleId, int paramZoneId);

   #endregion

   public virtual string GetSDKUserCenterImage()
   {
       return string.Empty;
   }
    public virtual void ShowUserCenter()
   {
   }

    public virtual void Logout()
   {

   }

   public virtual int GetLoginState()
   {
       return 1;
   }

   public virtual string GetSDKParam(string paramType)
   {
       return string.Empty;
   }
   
    public virtual void SendSDKCommand(string command, string param)
   { }
    protected SDKSenderImplInterface() { }
}

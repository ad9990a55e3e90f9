/*
 * Connects the launcher's account actions to SirinWrapper and turns its callbacks into messages,
 * events and stored user state. The public instance methods send requests for login, registration,
 * password change and reset, 2FA management and entering the world; their results arrive later
 * through callbackHandler, which configureSirin registers with the wrapper. callbackHandler passes
 * each response through a fixed chain of handlers and stops at the first one that returns true.
 * The handlers raise the static events, show text from the response tables or update the shared
 * UserData singleton. The constructor must run before anything else, because it fills the tables
 * and registers the handler.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using static RFLauncher.SirinResponseCodes;

namespace RFLauncher
{
    class SirinAPI
    {

        /// <summary>
        /// Shared user state taken from the UserData singleton in the constructor. login writes
        /// Username here, state-update callbacks write the account fields, and the 2FA handlers
        /// read _2FAStatus to decide which branch to take.
        /// </summary>
        private static RFLauncher.utility.UserData userData;
        /// <summary>
        /// Return-code-to-text tables, each keyed by the byte returnCode. The other tables are read
        /// only when requestSubId names their request, but serverResponses is checked for every
        /// subId.
        /// </summary>
        private static IDictionary<byte, string> serverResponses = new Dictionary<byte, string>();
        private static IDictionary<byte, string> registrationResponses = new Dictionary<byte, string>();
        private static IDictionary<byte, string> loginResponses= new Dictionary<byte, string>();
        private static IDictionary<byte, string> changePasswordResponses = new Dictionary<byte, string>();
        private static IDictionary<byte, string> resetPasswordResponses = new Dictionary<byte, string>();
        private static IDictionary<byte, string> enterWorldResponses = new Dictionary<byte, string>();


        /// <summary>
        /// Holds the handler in a static field so it stays reachable for as long as it is
        /// registered with the wrapper, rather than existing only as a temporary delegate.
        /// </summary>
        private static SirinWrapper.CallbackEventHandler callbackDelegate;
        public delegate void On2FAEnabledEvent();
        public delegate void On2FAInputTriggeredEvent(bool b2FAAuthConfirmPending);
        public delegate void OnLoggedInEvent();
        public delegate void OnLoggedOutEvent();
        public delegate void OnMessageFiredEvent(string message);
        public delegate void OnPasswordChangedEvent();
        public delegate void OnRegistrationSuccessfulEvent();
        public delegate void OnResetPasswordSuccessEvent();
        public delegate void OnSetup2FATriggeredEvent(string secret);
        /// <summary>
        /// The events are raised without a null check, so each must have a subscriber before a
        /// response that raises it can arrive.
        /// </summary>
        public static event OnMessageFiredEvent OnMessageFired;
        public static event OnLoggedOutEvent OnLoggedOut;
        public static event OnLoggedInEvent OnLoggedIn;
        public static event OnSetup2FATriggeredEvent OnSetup2FATriggered;
        public static event On2FAInputTriggeredEvent On2FAInputTriggered;
        public static event OnRegistrationSuccessfulEvent OnRegistrationSuccessful;
        public static event OnPasswordChangedEvent OnPasswordChanged;
        public static event OnResetPasswordSuccessEvent OnResetPasswordSuccess;
        public static event On2FAEnabledEvent On2FAEnabled;
        /// <summary>
        /// True only while the 2FA code being requested belongs to a login. handle2FAResponse sets
        /// it, a successful login clears it, and it is passed back to the UI with every
        /// On2FAInputTriggered.
        /// </summary>
        public static bool b2FAAuthConfirmPending { get; private set; }


        /// <summary>
        /// Because the tables are static and Dictionary.Add throws on an existing key, the
        /// constructor can run only once per process.
        /// </summary>
        public SirinAPI()
        {
            userData = RFLauncher.utility.UserData.Instance;
            initialiseResponseDictionaries();
            configureSirin();
        }
        public void resetPassword(string username, string password)
        {
            // Each request method returns at once. The outcome comes back asynchronously through
            // callbackHandler, keyed by the matching pt_lulo_*_rsp subId.
            SirinWrapper.Sirin_ResetPasswordA(username, password);
        }
        public void changePassword(string oldPassword, string newPassword)
        {
            SirinWrapper.Sirin_ChangePasswordA(oldPassword, newPassword);
        }
        public void register(string username, string password)
        {
            SirinWrapper.Sirin_RegisterA(username, password);
        }
        public void untrust2FADevice()
        {
            // Both untrust methods share one wrapper call that differs only in its argument. Their
            // reply is handled by handle2FATrustResponse.
            SirinWrapper.Sirin_UntrustPC(1);
        }
        public void untrustAll2FADevices()
        {
            SirinWrapper.Sirin_UntrustPC(2);
        }
        public void login(string username, string password)
        {
            SirinWrapper.Sirin_LoginA(username, password);
            // Username is stored as soon as the request is sent, whatever the server later
            // answers.
            userData.Username = username;
        }
        public void logout()
        {
            SirinWrapper.Sirin_Logout();
            // OnLoggedOut is raised locally without waiting for a server reply. A connection-close
            // callback does the same in handleServerErrors.
            OnLoggedOut();
        }
        public void launch()
        {
            // On success, handleEnterWorldResponse ends the launcher process.
            SirinWrapper.Sirin_EnterWorld(false, false);
        }
        public void manage2FA(bool enable)
        {
            SirinWrapper.Sirin_SecondFactorManage(enable);
        }
        public void _2FAConfirm(uint dwCode, bool trustThisPC, bool cancel)
        {
            SirinWrapper.Sirin_SecondFactorConfirm(dwCode, trustThisPC, cancel);
        }
        public void _2FACancel(string dwCode, bool trustThisPC, bool cancel)
        {
            SirinWrapper.Sirin_SecondFactorConfirm("", trustThisPC, cancel);
        }
        private void configureSirin()
        {
            callbackDelegate = callbackHandler;
            // The handler is registered before the endpoints are set and before any request can be
            // made, so no response is lost.
            SirinWrapper.Sirin_SetHandler(callbackDelegate);
            SirinWrapper.Sirin_SetLoginAddrA("203.0.113.10");
            SirinWrapper.Sirin_SetLoginPort(10001);
            SirinWrapper.Sirin_SetZoneAddrA("203.0.113.10");
            SirinWrapper.Sirin_SetZonePort(27780);
            // The nation value comes from the ClientLevel application setting.
            SirinWrapper.Sirin_SetNation(Properties.Settings.Default.ClientLevel);
        }
        /// <summary>
        /// Order decides meaning. Pushed messages and connection close come first, then parameter
        /// updates, then generic errors matched by returnCode alone, then 2FA prompts, then
        /// handlers matched by subId. Because handleUncaughtNonZeroTypes sits partway down,
        /// registration, login, 2FA-toggle and enter-world replies are recognised only when type is
        /// 0, while trust, change-password and reset-password replies are matched before type is
        /// checked.
        /// </summary>
        public static void callbackHandler(byte type, byte requestSubId, byte returnCode, IntPtr dataPointer)
        {
            if (handleServerErrors(returnCode, dataPointer)) return;
            if (handleUserStateChanged(returnCode, requestSubId, dataPointer)) return;
            if (handleRequestErrors(returnCode)) return;
            if (handle2FAResponse(returnCode, requestSubId, dataPointer)) return;
            if (handle2FATrustResponse(returnCode, requestSubId)) return;
            if (handleChangePasswordResponse(returnCode, requestSubId)) return;
            if (handleResetPasswordResponse(returnCode, requestSubId)) return;
            if (handleUncaughtNonZeroTypes(type)) return;
            if (handleRegistrationResponse(returnCode, requestSubId)) return;
            if (handleLoginResponse(returnCode, requestSubId)) return;
            if (handle2FAToggleResponse(returnCode, requestSubId)) return;
            if (handleEnterWorldResponse(returnCode, requestSubId)) return;
            // Reached only when no handler claimed the response. For example, returnCode 7 with
            // subId 3 shows "returnCode 7, subCode 3".
            OnMessageFired($"returnCode {returnCode}, subCode {requestSubId}");
        }

        private static bool handleResetPasswordResponse(byte returnCode, byte requestSubId)
        {
            if (requestSubId == pt_lulo_reset_pass_rsp)
            {
                // On success the event fires first, and then the success text is read from
                // resetPasswordResponses, which must therefore contain
                // err_lulo_reset_pass_success.
                if (returnCode == err_lulo_reset_pass_success)
                {
                    OnResetPasswordSuccess();
                    OnMessageFired(resetPasswordResponses[returnCode]);
                    return true;
                }
                else if (resetPasswordResponses.ContainsKey(returnCode))
                {
                    OnMessageFired(resetPasswordResponses[returnCode]);
                    return true;
                }
                else
                {
                    // Any reset-password reply is consumed here, including codes not in the table,
                    // so it never reaches the final fallback.
                    OnMessageFired("Response was not identified by client, 2FA is probably not enabled");
                    return true;
                }
            }
            return false;
        }

        private static bool handle2FATrustResponse(byte returnCode, byte requestSubId)
        {
            if (requestSubId == pt_lulo_2f_untrust_rsp)
            {
                // Only two codes have their own text. Every other reply to an untrust request ends
                // in the generic message.
                if (returnCode == err_lulo_2f_untrust_success)
                {
                    OnMessageFired("Trusted device/s removed successfully.");
                    return true;
                }
                else if (returnCode == err_lulo_2f_untrust_fail_2f_disabled)
                {
                    OnMessageFired("Could not remove trusted device, 2FA may not be enabled");
                    return true;
                }
                else
                {
                    OnMessageFired("Response was not identified by client");
                    return true;
                }
            }
            return false;
        }

        private static bool handleEnterWorldResponse(byte returnCode, byte requestSubId)
        {
            if (requestSubId == pt_lulo_enter_world_rsp)
            {
                if (returnCode == err_lulo_enter_world_success)
                {
                    // Environment.Exit ends the process here, so the return below is never reached
                    // and no message is shown on success.
                    Environment.Exit(0);
                    return true;
                }
                else
                {
                    // Failure codes, including the push-related ones, are shown with their text
                    // from enterWorldResponses.
                    if (enterWorldResponses.ContainsKey(returnCode))
                    {
                        OnMessageFired(enterWorldResponses[returnCode]);
                        return true;
                    }
                    else
                    {
                        OnMessageFired("Response was not identified by client");
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool handleChangePasswordResponse(byte returnCode, byte requestSubId)
        {
            if (requestSubId == pt_lulo_change_pass_rsp)
            {
                // Success is handled before the table lookup, so the success entry in
                // changePasswordResponses is not used by this branch.
                if (returnCode == err_lulo_change_pass_success)
                {
                    OnMessageFired("Password update successful");
                    OnPasswordChanged();
                    return true;
                }
                else
                {
                    if (changePasswordResponses.ContainsKey(returnCode))
                    {
                        OnMessageFired(changePasswordResponses[returnCode]);
                        return true;
                    }
                    else
                    {
                        OnMessageFired("Password change response was not identified by client");
                        return true;
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// The same subId answers both enabling and disabling. Which one happened is inferred from
        /// userData._2FAStatus, which a param_2fa_status update in handleUserStateChanged should
        /// already have set.
        /// </summary>
        private static bool handle2FAToggleResponse(byte returnCode, byte requestSubId)
        {
            if (requestSubId == pt_lulo_2f_enable_rsp)
            {
                if (returnCode == err_lulo_2f_enable_success)
                {
                    // If the stored status is true, enabling is reported and On2FAEnabled fires.
                    // If it is false, the reply is treated as a disable.
                    if (userData._2FAStatus == true)
                    {
                        On2FAEnabled();
                        OnMessageFired("2FA Enabled");
                        return true;
                    }
                    else
                    {
                        OnMessageFired("2FA Disabled, all trusted devices removed");
                        return true;
                    }
                }
                else if (returnCode == err_lulo_2f_enable_fail_already_done)
                {
                    OnMessageFired("2FA is already enabled on this account");
                    return true;
                }
                else
                {
                    OnMessageFired("2FA response was not identified by client");
                    return true;
                }
            }
            return false;
        }

        private static bool handleLoginResponse(byte returnCode, byte requestSubId)
        {
            if (requestSubId == pt_lulo_auth_rsp)
            {
                // Clearing the flag ends the login's 2FA state so that later code prompts are not
                // treated as part of the login.
                if (returnCode == err_lulo_auth_success)
                {
                    b2FAAuthConfirmPending = false;
                    OnLoggedIn();
                    return true;
                }
                else
                {
                    // Success returns above, so only failure codes are shown from loginResponses
                    // here.
                    if (loginResponses.ContainsKey(returnCode))
                    {
                        OnMessageFired(loginResponses[returnCode]);
                        return true;
                    }
                    else
                    {
                        OnMessageFired("login response was not identified by client");
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool handleRegistrationResponse(byte returnCode, byte requestSubId)
        {
            if (requestSubId == pt_lulo_register_rsp)
            {
                if (returnCode == err_lulo_register_success)
                {
                    OnMessageFired("Registration Successful!");
                    OnRegistrationSuccessful();
                    return true;
                }
                else
                {
                    if (registrationResponses.ContainsKey(returnCode))
                    {
                        OnMessageFired(registrationResponses[returnCode]);
                        return true;
                    }
                    else
                    {
                        OnMessageFired("Registration response was not identified by client");
                        return true;
                    }
                }
            }
            return false;
        }

        private static bool handleUncaughtNonZeroTypes(byte type)
        {
            // Any response with a nonzero type that earlier handlers did not claim is consumed
            // here with a generic message.
            if (type != 0)
            {
                OnMessageFired("Response was not identified by client");
                return true;
            }
            return false;
        }

        private static bool handle2FAResponse(byte returnCode, byte requestSubId, IntPtr dataPointer)
        {
            // Matched by returnCode before any subId handler, so a confirm request on any subId is
            // handled here.
            if (returnCode == err_lulo_2f_confirm_required)
            {
                // Enable requested while 2FA is still off: dataPointer holds an ANSI secret for
                // the authenticator setup, so the setup screen is shown instead of a code prompt.
                if (requestSubId == pt_lulo_2f_enable_rsp && userData._2FAStatus == false)
                {
                    b2FAAuthConfirmPending = false;
                    string secret = Marshal.PtrToStringAnsi(dataPointer);
                    OnSetup2FATriggered(secret);
                    return true;
                }
                else if (requestSubId == pt_lulo_auth_rsp)
                {
                    // A code requested during login sets the flag so the UI knows the confirmation
                    // will finish the login. Any other subId, including enable while 2FA is
                    // already on, clears it.
                    b2FAAuthConfirmPending = true;
                }
                else
                {
                    b2FAAuthConfirmPending = false;
                }
                On2FAInputTriggered(b2FAAuthConfirmPending);
                return true;
            }
            else if (returnCode == err_lulo_fail_2f_code)
            {
                OnMessageFired("2FA code incorrect");
                // A wrong code asks for input again with the flag unchanged, so a failed login
                // code keeps the prompt in login mode.
                On2FAInputTriggered(b2FAAuthConfirmPending);
                return true;
            }
            return false;
        }

        private static bool handleRequestErrors(byte returnCode)
        {
            // Matched by returnCode for every subId, so these generic errors take precedence over
            // any request-specific table holding the same code.
            if (serverResponses.ContainsKey(returnCode))
            {
                OnMessageFired(serverResponses[returnCode]);
                return true;
            }
            return false;
        }

        private static bool handleUserStateChanged(byte returnCode, byte requestSubId, IntPtr dataPointer)
        {
            // For parameter updates, requestSubId names the parameter and dataPointer points at
            // its value: a single byte for flags and billing type, and a 32-bit integer for
            // counters.
            if (returnCode == err_result_update_param_value)
            {
                switch (requestSubId)
                {
                    case param_2fa_status:
                        // Any nonzero byte counts as enabled. For example, 0 gives false and 1 or
                        // 255 gives true.
                        if (Marshal.ReadByte(dataPointer) == 0)
                        {
                            userData._2FAStatus = false;
                        }
                        else
                        {
                            userData._2FAStatus = true;
                        }
                        return true;
                    case param_ban_remain:
                        // The signed value read is reinterpreted as unsigned, so a read of -1 is
                        // stored as 4294967295.
                        userData.BanRemaining = (uint)Marshal.ReadInt32(dataPointer);
                        return true;
                    case param_billing_remain:
                        userData.BillingRemaining = (uint)Marshal.ReadInt32(dataPointer);
                        return true;
                    case param_billing_type:
                        userData.BillingType = Marshal.ReadByte(dataPointer);
                        return true;
                    case param_capture_status:
                        if (Marshal.ReadByte(dataPointer) == 0)
                        {
                            userData.IsCaptured = false;
                        }
                        else
                        {
                            userData.IsCaptured = true;
                        }
                        return true;
                    case param_cash_value:
                        userData.CashShopBalance = (uint)Marshal.ReadInt32(dataPointer);
                        return true;
                    case param_chat_lock_remain:
                        userData.ChatLockRemaining = (uint)Marshal.ReadInt32(dataPointer);
                        return true;
                    case param_premium_remain:
                        userData.PremiumRemaining = (uint)Marshal.ReadInt32(dataPointer);
                        return true;
                    // Unknown parameters are still consumed, so they never fall through to the
                    // generic error tables.
                    default:
                        OnMessageFired("State update was unhandled");
                        return true;
                }
            }
            return false;
        }

        private static bool handleServerErrors(byte returnCode, IntPtr dataPointer)
        {
            // The text encoding comes from the return code: the unicode code is read as UTF-16 and
            // the ascii code as ANSI, both up to the first null.
            if (returnCode == err_result_msg_unicode)
            {
                string data = Marshal.PtrToStringUni(dataPointer);
                OnMessageFired(data);
                return true;
            }
            else if (returnCode == err_result_msg_ascii)
            {
                string data = Marshal.PtrToStringAnsi(dataPointer);
                OnMessageFired(data);
                return true;
            }
            else if (returnCode == err_result_connection_close)
            {
                // On a dropped connection the wrapper session is logged out as well as the UI, the
                // same as an explicit logout.
                SirinWrapper.Sirin_Logout();
                OnLoggedOut();
                return true;
            }
            return false;
        }

        private static void initialiseResponseDictionaries()
        {
            // Add throws if two constants share a value within one table, so the codes in each
            // table must be distinct.
            serverResponses.Add(err_lulo_fail_timeout, "Too many requests!");
            serverResponses.Add(err_lulo_fail_not_authed, "Authentication required!");
            serverResponses.Add(err_lulo_fail_internal_error, "Internal error!");
            serverResponses.Add(err_lulo_fail_data_error, "Invalid input data!");
            serverResponses.Add(err_lulo_fail_incorrect_state, "Invalid state to use this operation!");
            serverResponses.Add(err_lulo_fail_feature_disabled, "Feature disabled!");
            serverResponses.Add(err_lulo_fail_closed, "Request fail! Login closed.");
            serverResponses.Add(err_lulo_fail_banned_hwid, "Request fail! Computer banned.");
            registrationResponses.Add(err_lulo_register_fail_duplicate, "Registration failed, duplicate username.");
            loginResponses.Add(err_lulo_auth_success, "Login Successful");
            loginResponses.Add(err_lulo_auth_fail_id_or_pass, "Login fail! Wrong login and/or password.");
            loginResponses.Add(err_lulo_auth_fail_banned, "Login fail! Account banned.");
            loginResponses.Add(err_lulo_auth_capture_fail_id, "Login fail! Capturing account not found.");
            loginResponses.Add(err_lulo_auth_capture_fail_permission, "Login fail! Account capture not permitted.");
            changePasswordResponses.Add(err_lulo_change_pass_success, "Password changed successfully.");
            changePasswordResponses.Add(err_lulo_change_pass_fail_wrong_pass, "Incorrect current password.");
            resetPasswordResponses.Add(err_lulo_reset_pass_success, "Password reset successful");
            resetPasswordResponses.Add(err_lulo_reset_pass_fail_wrong_id, "Password reset failed: Could not find login");
            resetPasswordResponses.Add(err_lulo_reset_pass_fail_2f_disabled, "Password reset failed: 2FA not enabled on account.");
            enterWorldResponses.Add(err_lulo_enter_world_fail_gm_controlled, "Enter world fail! Account captured by GM.");
            enterWorldResponses.Add(err_lulo_enter_world_push_pending, "Push fail! Push operation already in progress.");
            // This code is listed among the enter-world failures, so its success-sounding text is
            // shown as a message and the process does not exit.
            enterWorldResponses.Add(err_lulo_enter_world_push_close_wait, "Push connection success!");
            enterWorldResponses.Add(err_lulo_enter_world_fail_max_online, "Enter world fail! Max server online reached.");
        }
    }
}

/*
 * Defines byte constants for a request/response protocol: packet type ids, per-packet result
 * codes, shared error codes and parameter ids. None of these values is read or written here. They
 * only matter where other code compares a received byte against them. Several groups reuse small
 * numbers such as 0 and 1. So a byte has to be read in the context of the packet or field it came
 * from.
 */
namespace RFLauncher
{
    internal static class SirinResponseCodes
    {
        /// <summary>
        /// The shared failure codes run from 51 to 60. This keeps them above every per-packet
        /// result value in this class, which go no higher than 6.
        /// </summary>
        public const byte err_lulo_fail_timeout = 51;
        public const byte err_lulo_fail_not_authed = 52;
        public const byte err_lulo_2f_confirm_required = 53;
        public const byte err_lulo_fail_2f_code = 54;
        public const byte err_lulo_fail_internal_error = 55;
        public const byte err_lulo_fail_data_error = 56;
        public const byte err_lulo_fail_incorrect_state = 57;
        public const byte err_lulo_fail_feature_disabled = 58;
        public const byte err_lulo_fail_closed = 59;
        public const byte err_lulo_fail_banned_hwid = 60;
        /// <summary>
        /// A second error block, 100 to 109, sits apart from 51 to 60, so the value alone shows
        /// which block a code belongs to.
        /// </summary>
        public const byte err_sirin_sdk_invalid_input = 100;
        public const byte err_sirin_sdk_invalid_language = 101;
        public const byte err_sirin_sdk_invalid_ip = 102;
        public const byte err_sirin_sdk_invalid_host_addr = 103;
        public const byte err_sirin_sdk_parse_packet_error = 104;
        public const byte err_sirin_sdk_send_failed = 105;
        public const byte err_sirin_sdk_wait_failed = 106;
        public const byte err_sirin_sdk_connect_login_failed = 107;
        public const byte err_sirin_sdk_send_wait_failed = 108;
        public const byte err_sirin_sdk_trying_connect = 109;
        /// <summary>
        /// These four count down from 255. That puts 252 to 255 at the top of the byte range, above
        /// every other code here.
        /// </summary>
        public const byte err_result_msg_unicode = 255;
        public const byte err_result_msg_ascii = 254;
        public const byte err_result_connection_close = 253;
        public const byte err_result_update_param_value = 252;

        /// <summary>
        /// Parameter ids run from 1 to 8, and their names parallel the fields of SirinUserData.
        /// They overlap numerically with the packet type ids, so the two sets cannot be told apart
        /// by value alone.
        /// </summary>
        public const byte param_ban_remain = 1;
        public const byte param_chat_lock_remain = 2;
        public const byte param_billing_type = 3;
        public const byte param_billing_remain = 4;
        public const byte param_premium_remain = 5;
        public const byte param_cash_value = 6;
        public const byte param_2fa_status = 7;
        public const byte param_capture_status = 8;

        /// <summary>
        /// Each request type is even, and its response is the next odd number. For example,
        /// register request 0 pairs with response 1, and enter-world request 16 pairs with 17.
        /// </summary>
        public const byte pt_lulo_register_req = 0;
        public const byte pt_lulo_register_rsp = 1;
        /// <summary>
        /// Per-packet results start again at 0 for success. Register fail duplicate (1) therefore
        /// has the same value as auth fail id or pass (1), so the response type decides the
        /// meaning.
        /// </summary>
        public const byte err_lulo_register_success = 0;
        public const byte err_lulo_register_fail_duplicate = 1;

        public const byte pt_lulo_auth_req = 2;
        public const byte pt_lulo_auth_rsp = 3;
        public const byte err_lulo_auth_success = 0;
        public const byte err_lulo_auth_fail_id_or_pass = 1;
        public const byte err_lulo_auth_fail_banned = 2;
        public const byte err_lulo_auth_capture_fail_id = 3;
        public const byte err_lulo_auth_capture_fail_permission = 4;

        public const byte pt_lulo_2f_auth_req = 4;
        public const byte pt_lulo_2f_auth_rsp = 5;
        public const byte err_lulo_2f_auth_success = 0;

        public const byte pt_lulo_2f_enable_req = 6;
        public const byte pt_lulo_2f_enable_rsp = 7;
        public const byte err_lulo_2f_enable_success = 0;
        public const byte err_lulo_2f_enable_fail_already_done = 1;

        public const byte pt_lulo_2f_untrust_req = 8;
        public const byte pt_lulo_2f_untrust_rsp = 9;
        public const byte err_lulo_2f_untrust_success = 0;
        public const byte err_lulo_2f_untrust_fail_2f_disabled = 1;

        public const byte pt_lulo_change_pass_req = 10;
        public const byte pt_lulo_change_pass_rsp = 11;
        public const byte err_lulo_change_pass_success = 0;
        public const byte err_lulo_change_pass_fail_wrong_pass = 1;

        public const byte pt_lulo_reset_pass_req = 12;
        public const byte pt_lulo_reset_pass_rsp = 13;
        public const byte err_lulo_reset_pass_success = 0;
        public const byte err_lulo_reset_pass_fail_wrong_id = 1;
        public const byte err_lulo_reset_pass_fail_2f_disabled = 2;

        public const byte pt_lulo_help_req = 14;
        public const byte pt_lulo_help_rsp = 15;
        public const byte err_lulo_help_success = 0;

        public const byte pt_lulo_enter_world_req = 16;
        public const byte pt_lulo_enter_world_rsp = 17;
        public const byte err_lulo_enter_world_success = 0;
        /// <summary>
        /// Enter-world has the widest result set, 0 to 6, which still stays below the shared 51 to
        /// 60 range.
        /// </summary>
        public const byte err_lulo_enter_world_fail_push_require = 1;
        public const byte err_lulo_enter_world_fail_gm_controlled = 2;
        public const byte err_lulo_enter_world_push_pending = 3;
        public const byte err_lulo_enter_world_push_close_wait = 4;
        public const byte err_lulo_enter_world_fail_max_online = 5;
        public const byte err_lulo_enter_world_fail_billing_end = 6;
    }
}

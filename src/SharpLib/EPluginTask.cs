/*
 * Kinds of task a plugin can run, numbered implicitly from zero in declaration order, so
 * PLUGIN_TASK_NONE is zero and is the default value.
 */
namespace SharpLib
{
    public enum EPluginTask
    {
        /// <summary>
        /// Inserting or reordering members changes the integer value of each later member, because
        /// none of them has an explicit value.
        /// </summary>
        PLUGIN_TASK_NONE,
        PLUGIN_TASK_CONNECT,
        PLUGIN_TASK_TEST_MI,
        PLUGIN_TASK_TEST_VOICE,
        PLUGIN_TASK_TEST_ETH,
        PLUGIN_TASK_SEND_RECORD,
        PLUGIN_TASK_READ_SMS,
        PLUGIN_TASK_SEND_SMS,
        PLUGIN_TASK_SEND_COMMAND_SMS,
        PLUGIN_TASK_INCOMING,
	    PLUGIN_TASK_READ_LEVEL,
	    PLUGIN_TASK_READ_REG,
        PLUGIN_TASK_TRANSIT,
        PLUGIN_TASK_SERVICE,
        PLUGIN_TASK_SYNC_SMS,
	    PLUGIN_TASK_CHECK_BALANCE,
	    PLUGIN_TASK_SIM2,
	    PLUGIN_TASK_CLOSE_MI,
	    PLUGIN_TASK_GPRS,
	    PLUGIN_TASK_TEST
    }
}

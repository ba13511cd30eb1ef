using UnityEngine;

public static class ErrorHandler 
{
    public static void Log(string message) {
    	//show pop of information log type
    	ApplicationManager.instance.ThrowSuccessMessage(message);
    }
    public static void LogError(string message) {
    	//show pop of error log type
    	ApplicationManager.instance.ThrowErrorMessage(message);
    }
}

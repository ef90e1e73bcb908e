/*
 * Gates change notifications: the callback runs only while Helper.IsSaving is false, so saves
 * raise no PropertyChanged events.
 */
using System;

namespace ERespondentN.Data
{
    public static class PropertyChangedNotificationInterceptor
    {
        public static void Intercept(object target,
            Action onPropertyChangedAction, string propertyName)
        {
            if (!Helper.IsSaving)
                onPropertyChangedAction();
        }
    }
}

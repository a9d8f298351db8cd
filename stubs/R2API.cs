// Working replacement for R2API.Utils.Reflection (R2API, the mod API library): reads, writes and
// calls public and non-public instance members by name. Not R2API's code.
using System.Linq;
using System.Reflection;

namespace R2API.Utils
{
    public static class Reflection
    {
        private const BindingFlags instanceMembers = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;

        public static T GetFieldValue<T>(object instance, string fieldName)
        {
            return (T)instance.GetType().GetField(fieldName, instanceMembers).GetValue(instance);
        }

        public static void SetFieldValue<T>(object instance, string fieldName, T value)
        {
            instance.GetType().GetField(fieldName, instanceMembers).SetValue(instance, value);
        }

        public static object InvokeMethod(object instance, string methodName, params object[] args)
        {
            MethodInfo method = instance.GetType().GetMethods(instanceMembers).First(m => m.Name == methodName && m.GetParameters().Length == args.Length);
            return method.Invoke(instance, args);
        }
    }
}

// Stand-in for Unity's Android bridge (AndroidJavaClass, AndroidJavaObject): a call goes to the
// stand-in class marked [JavaClass("...")] for that Java class name; any other class throws, as
// it would off a device. Not Unity.
using System;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class JavaClassAttribute : Attribute
    {
        public string Name { get; }
        public JavaClassAttribute(string name) { Name = name; }
    }

    public class AndroidJavaObject : IDisposable
    {
        protected readonly Type target;
        readonly string className;

        public AndroidJavaObject(string className, params object[] args)
        {
            this.className = className;
            target = AppDomain.CurrentDomain.GetAssemblies().SelectMany(a => a.GetTypes())
                .FirstOrDefault(t => t.GetCustomAttribute<JavaClassAttribute>()?.Name == className);
        }

        /// <summary>
        /// Every call, Call included, goes to a public static method matched only by name and
        /// argument count, with each argument converted by Convert.ChangeType; Unity's Call targets
        /// the Java instance and matches the full signature.
        /// </summary>
        protected object Invoke(string method, object[] args)
        {
            if (target == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
            MethodInfo m = target.GetMethods(BindingFlags.Public | BindingFlags.Static)
                .FirstOrDefault(x => x.Name == method && x.GetParameters().Length == args.Length);
            if (m == null) throw new Exception("java.lang.NoSuchMethodError: " + className + "." + method);
            ParameterInfo[] ps = m.GetParameters();
            object[] conv = args.Select((a, i) => a == null ? null : Convert.ChangeType(a, ps[i].ParameterType)).ToArray();
            return m.Invoke(null, conv);
        }

        public void Call(string methodName, params object[] args) { Invoke(methodName, args); }
        public T Call<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }
        public T Get<T>(string fieldName) { return GetStatic<T>(fieldName); }
        public T GetStatic<T>(string fieldName)
        {
            if (target == null) throw new Exception("java.lang.ClassNotFoundException: " + className);
            return (T)target.GetField(fieldName, BindingFlags.Public | BindingFlags.Static).GetValue(null);
        }
        public void Dispose() { }
    }

    public class AndroidJavaClass : AndroidJavaObject
    {
        public AndroidJavaClass(string className) : base(className) { }
        public void CallStatic(string methodName, params object[] args) { Invoke(methodName, args); }
        public T CallStatic<T>(string methodName, params object[] args) { return (T)Invoke(methodName, args); }
    }
}

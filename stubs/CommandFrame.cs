// Replacement of the maker's command framework Cyai.ProjectTEK.CommandFrame: finds the methods marked
// with RegisterCommand, checks a step's parameters against them and invokes them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Cyai.ProjectTEK.CommandFrame
{
    [AttributeUsage(AttributeTargets.Method)]
    public class RegisterCommandAttribute : Attribute
    {
        public RegisterCommandAttribute(string name, string description, params string[] parameterNames)
        {
            Name = name;
        }

        public string Name { get; private set; }
    }

    public class CmdRunResultBase
    {
        public bool IsSuccess { get; set; }

        public Exception CmdException { get; set; }
    }

    public class CommandsManager
    {
        private readonly Dictionary<string, KeyValuePair<object, MethodInfo>> _commands = new Dictionary<string, KeyValuePair<object, MethodInfo>>();

        public CommandsManager(object[] instances, Type[] types)
        {
            for (int i = 0; i < types.Length; i++)
            {
                foreach (var method in types[i].GetMethods(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static))
                {
                    var attribute = method.GetCustomAttribute<RegisterCommandAttribute>();
                    if (attribute != null)
                    {
                        _commands[attribute.Name] = new KeyValuePair<object, MethodInfo>(instances[i], method);
                    }
                }
            }
        }

        public bool CheckParms(string name, ref string err, string[] parameters)
        {
            try
            {
                Convert(name, parameters);
                return true;
            }
            catch (Exception ex)
            {
                err = ex.Message;
                return false;
            }
        }

        public object ExeCmd(string name, string[] parameters)
        {
            var args = Convert(name, parameters);
            try
            {
                return _commands[name].Value.Invoke(_commands[name].Key, args);
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        private object[] Convert(string name, string[] parameters)
        {
            if (!_commands.ContainsKey(name))
            {
                throw new ArgumentException($"命令{name}不存在");
            }
            var infos = _commands[name].Value.GetParameters();
            if (infos.Length != parameters.Length)
            {
                throw new ArgumentException($"命令{name}需要{infos.Length}个参数，实际为{parameters.Length}个");
            }
            var args = new object[infos.Length];
            for (int i = 0; i < infos.Length; i++)
            {
                try
                {
                    args[i] = System.Convert.ChangeType(parameters[i], infos[i].ParameterType, CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    throw new ArgumentException($"命令{name}的参数{infos[i].Name}“{parameters[i]}”不能转换为{infos[i].ParameterType.Name}");
                }
            }
            return args;
        }
    }
}

/*
 * Holds one step of a loaded task: the command name to dispatch, its parameter strings, the raw
 * descriptor fields and an extra label. TaskManager.LoadTask uses the four-argument constructor
 * and passes the step's section name as AddInfo.
 */
using System;

namespace Evvalix
{
    public class CmdLine
    {
        /// <summary>
        /// Each instance gets its own random Guid when it is built, so two steps with the same
        /// contents still differ here.
        /// </summary>
        public Guid CyGuid { get; private set; } = Guid.NewGuid();

        public CmdLine(string name, string[] parameters, string[] paramsAttribute)
        {
            CmdName = name;
            CmdParamsAttribute = paramsAttribute;
            CmdParams = parameters;
        }

        public CmdLine(string name, string[] parameters)
        {
            CmdName = name;
            CmdParams = parameters;
        }

        public CmdLine(string name, string[] parameters, string addInfo)
        {
            CmdName = name;
            CmdParams = parameters;
            AddInfo = addInfo;
        }

        public CmdLine(string name, string[] parameters, string[] paramsAttribute, string addInfo)
        {
            CmdName = name;
            CmdParams = parameters;
            AddInfo = addInfo;
            CmdParamsAttribute = paramsAttribute;
        }

        public string CmdName { get; private set; }

        public string AddInfo { get; private set; }

        public string[] CmdParamsAttribute { get; private set; }

        public string[] CmdParams { get; private set; }
    }
}

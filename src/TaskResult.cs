/*
 * Adds a Data string to the framework's run result; ExecuteTask sets it to "Null" when a step
 * throws.
 */
using Cyai.ProjectTEK.CommandFrame;

namespace Evvalix
{
    public class TaskResult : CmdRunResultBase
    {
        public string Data { get; set; }
    }
}

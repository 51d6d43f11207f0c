/*
 * Result type for ExternalTask commands and event data carrying alarm text.
 */
using Cyai.ProjectTEK.CommandFrame;
using System;

namespace Evvalix
{
    public class ExternalTaskResult:TaskResult
    {

    }

    public class MachineAlarmEventArgs : EventArgs
    {
        public string Info { get; set; }
    }
}

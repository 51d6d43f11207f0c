/*
 * Keeps a static list of active alarms, shared by all instances and matched by message text.
 * Constructing an Alarm does the work: a new message with status true is listed and passed to the
 * external task's alarm handler, and a later false status for the same message removes it. Reset
 * empties the shared list.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Evvalix
{
    public class Alarm
    {
        /// <summary>
        /// Only alarms built with status true are added, and only when no entry has the same
        /// message, so every entry has Status true and each message appears at most once.
        /// </summary>
        public static List<Alarm> Alarms = new List<Alarm>();
        private string _Message;
        private bool _Status;
        ExternalTask externalTask = ExternalTask.CreateInstance();
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="status">报警状态，触发还是消除</param>
        /// <param name="message">报警的消息</param>
        public Alarm(bool status, string message)
        {
            try
            {
                IEnumerable<Alarm> allAlarms = Alarms.Where(p => p.Message.Equals(message));
                // A message already listed is never added or raised again, so two calls of
                // Alarm(true, "X") fire the handler once.
                if (allAlarms.Count() == 0)
                {
                    _Message = message;
                    _Status = status;
                    if (status)
                    {
                        Alarms.Add(this);
                        OnAlarm();
                    }
                }
                else
                {
                    // Listed entries are all true, so this removes an entry only when status is
                    // false: Alarm(false, "X") clears X. In this branch the new object's own
                    // fields stay unset.
                    if (allAlarms.First().Status != status)
                    {
                        Alarms.Remove(allAlarms.First());
                    }
                }
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 报警消息
        /// </summary>
        public string Message
        {
            get
            {
                return _Message;
            }
        }
        /// <summary>
        /// 报警状态
        /// </summary>
        public bool Status
        {
            get
            {
                return _Status;
            }
        }
        /// <summary>
        /// 触发警报
        /// </summary>
        private void OnAlarm()
        {
            try
            {
                this.externalTask.ExecuteAlarm(Message);
            }
            catch (Exception)
            {
                throw;
            }
        }
        /// <summary>
        /// 重置
        /// </summary>
        public void Reset()
        {
            // The list is static, so this clears the alarms of every instance and calls no
            // external handler.
            Alarms.Clear();
        }
    }
}

/*
 * Runs an action on the caller's dispatcher after a delay. The sleep happens on a thread-pool
 * thread through the delegate's BeginInvoke, and the action is then posted back, so DoWork must be
 * called on the thread meant to run the action.
 */
using System;
using System.Threading;
using System.Windows.Threading;

namespace NovelReport.Helpers
{
    public class WaitDoHelper
    {
        /// <summary>
        /// 通过线程延时处理,避免发生键盘读取事件时多次请求后台
        /// </summary>
        /// <param name="action">被执行的事件委托</param>
        /// <param name="millisecond">延时时间(毫秒)</param>
        public static void DoWork(Action action, int millisecond = 500)
        {
            //任务的异步调用-委托.
            Action<Dispatcher, Action, int> action1 = new Action<Dispatcher, Action, int>(DoWorkAsync);
            //开始委托的异步调用
            action1.BeginInvoke(Dispatcher.CurrentDispatcher, action, millisecond, null, null);
        }

        public static void DoWorkAsync(Dispatcher dispatcher, Action action, int millisecond)
        {
            Thread.Sleep(millisecond);
            dispatcher.BeginInvoke(action);
        }
    }
}

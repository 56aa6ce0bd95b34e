/*
 * Static relay that lets the send code report progress without knowing the receiver.
 * OnSetProcessBarMax publishes the total and OnSetProcessBar publishes the current position;
 * either call does nothing when no handler is subscribed.
 */
using System;

namespace dalvevio
{
    public class DelegateCollection
    {
        #region 进度条属性设置委托函数
        public static event Action<int> SetProcessBar;

        public static void OnSetProcessBar(int value)
        {
            if (SetProcessBar != null)
            {
                SetProcessBar(value);
            }
        }
        #endregion

        #region 进度条属性设置委托函数
        public static event Action<int> SetProcessBarMax;

        public static void OnSetProcessBarMax(int value)
        {
            if (SetProcessBarMax != null)
            {
                SetProcessBarMax(value);
            }
        }
        #endregion
    }
}

// Stand-in for the workstation's module framework and message bus (NovelModuleBase, the bus node,
// its messages): the workstation that loads report modules is not served, so this is the part of it
// that a module talks to.
using NovelBusInterface;
using NovelCommunicateService.DTO;
using NovelCommunicateService.Entity;
using NovelModuleBaseNS;
using System.Collections.Generic;
using System.Windows.Controls;

namespace NovelModuleBaseNS
{
    /// <summary>
    /// 工作区：宿主程序显示模块视图的地方
    /// </summary>
    public interface INovelWorkspace
    {
        void AddView(NovelModuleBase module);

        void OnModuleViewActivited(NovelModuleBase module);
    }

    /// <summary>
    /// 工作站模块基类
    /// </summary>
    public abstract class NovelModuleBase
    {
        public abstract string ModelName { get; }
        public abstract string ModelDisplayText { get; }
        public abstract string ModuleIconFile { get; }
        public abstract bool StartOnLoad { get; }

        public Control ModuleControlPanel { get; set; }

        /// <summary>
        /// 注册模块的总线节点
        /// </summary>
        public INovelBusNode BusNode { get; set; }

        /// <summary>
        /// 宿主程序交给模块的工作区
        /// </summary>
        public INovelWorkspace workspace { get; set; }

        public abstract UserControl CreateView();
        public abstract bool DestroyView(string workflowUID);
        public abstract void OnOtherBusNodeRegistNotify(INovelBusNode busNode, string sOtherBusNodeName);
        public abstract void OnOtherBusNodeUnregistNotify(INovelBusNode busNode, string sOtherBusNodeName);
        public abstract void OnRegistResult(INovelBusNode busNode, bool bSuccess, string strErrorInfo);
        public abstract void OnReceiveMessage(INovelBusNode busNode, BusMessage busMessage);
    }
}

namespace NovelBusInterface
{
    /// <summary>
    /// 总线节点
    /// </summary>
    public interface INovelBusNode
    {
    }
}

namespace NovelBusNodeCS
{
    /// <summary>
    /// 一个模块的总线节点：注册模块，记住它订阅的消息，只把订阅的消息交给它
    /// </summary>
    public class NovelBusNode : INovelBusNode
    {
        private NovelModuleBase module;
        private readonly List<string> subscribed = new List<string>();

        public void Regist(NovelModuleBase module)
        {
            this.module = module;
            module.BusNode = this;
            module.OnRegistResult(this, true, null);
        }

        /// <summary>
        /// 订阅消息；节点上没有注册模块时失败
        /// </summary>
        public int SubscribeMessage(List<string> lsMessageID)
        {
            if (module == null)
            {
                return (int)MessageRetCode.Failed;
            }
            subscribed.AddRange(lsMessageID);
            return (int)MessageRetCode.Succeed;
        }

        public void SendMessage(BusMessage message)
        {
            if (module != null && subscribed.Contains(message.sMessageID))
            {
                module.OnReceiveMessage(this, message);
            }
        }
    }
}

namespace NovelCommunicateService.Entity
{
    public class BusMessage
    {
        public string sMessageID { get; set; }
        public byte[] pData { get; set; }
    }
}

namespace NovelCommunicateService.DTO
{
    public enum MessageRetCode
    {
        Succeed = 0,
        Failed = 1
    }
}

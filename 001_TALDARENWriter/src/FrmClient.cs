using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows.Forms;
using TALDAREN.Socket.Core;
using TALDAREN.Writer.Properties;

namespace TALDAREN.Writer
{
    /// <summary>
    /// 遥控器窗体（远程烧写）：以本地客户端或远程烧写端连接服务器，本地客户端绑定远程ID后远程烧写/读取
    /// </summary>
    public class FrmClient : Form
    {
        private ClientContract _contract;
        private bool _isBind;
        private Dictionary<McuSeriesType, FrmConfiguration> _chipPages;
        private TextBox txtServerIP = new TextBox(), txtServerPort = new TextBox { Width = 60 }, txtRemoteID = new TextBox { Name = "txtRemoteID", Width = 60 };
        private TextBox txtLog = new TextBox { Name = "txtLog", Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Dock = DockStyle.Fill };
        private ComboBox cmbMcuType = new ComboBox { Name = "cmbMcuType", DropDownStyle = ComboBoxStyle.DropDownList };
        private RadioButton rbLocal = new RadioButton { Text = WriterStrings.LocalClient, Checked = true, AutoSize = true }, rbRemote = new RadioButton { Name = "rbRemote", Text = WriterStrings.RemoteWriterClient, AutoSize = true };
        private Button btnConnect = new Button { Name = "btnConnect", Text = WriterStrings.ConnectServer, AutoSize = true }, btnDisconnect = new Button { Name = "btnDisconnect", Text = WriterStrings.DisconnectServer, AutoSize = true, Enabled = false },
            btnBind = new Button { Name = "btnBind", Text = WriterStrings.Bind, Enabled = false }, btnWrite = new Button { Name = "btnWrite", Text = WriterStrings.Write, Enabled = false }, btnRead = new Button { Name = "btnRead", Text = WriterStrings.Read, Enabled = false };
        private Label lblClientID = new Label { Name = "lblClientID", Text = "ID: 0", AutoSize = true }, lblStatus = new Label { Text = WriterStrings.ServerNotConnected, AutoSize = true };
        private ProgressBar pbProgress = new ProgressBar { Dock = DockStyle.Bottom };

        /// <param name="chipPages">FrmMain 创建的各系列芯片配置页，远程烧写/读取前由它刷新参数</param>
        public FrmClient(Dictionary<McuSeriesType, FrmConfiguration> chipPages)
        {
            _chipPages = chipPages;
            Text = WriterStrings.RemoteWinName;
            txtServerIP.Text = Settings.Default.ServerIP;
            txtServerPort.Text = Settings.Default.ServerPort.ToString();
            // 远程烧写的数据来自已打开的芯片窗体
            cmbMcuType.Items.AddRange(Global.WriterData.Keys.Cast<object>().ToArray());
            if (cmbMcuType.Items.Count > 0)
            {
                cmbMcuType.SelectedIndex = 0;
            }
            FlowLayoutPanel panel = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true };
            panel.Controls.AddRange(new Control[] { new Label { Text = WriterStrings.Server, AutoSize = true }, txtServerIP, txtServerPort, rbLocal, rbRemote, btnConnect, btnDisconnect, lblStatus, lblClientID,
                new Label { Text = WriterStrings.RemoteID, AutoSize = true }, txtRemoteID, btnBind, cmbMcuType, btnWrite, btnRead });
            Controls.AddRange(new Control[] { txtLog, pbProgress, panel });
            btnConnect.Click += (s, e) =>
            {
                if (!IPAddress.TryParse(txtServerIP.Text, out _))
                {
                    OnMessageReceive(WriterStrings.CheckServerAddress);
                    return;
                }
                if (!ushort.TryParse(txtServerPort.Text, out _))
                {
                    OnMessageReceive(WriterStrings.CheckServerPort);
                    return;
                }
                btnConnect.Enabled = false;
                _contract = new ClientContract(this, rbRemote.Checked ? ClientType.RemoteWriterClient : ClientType.LocalWriterClient);
                _contract.SyncConnectToServer();
            };
            btnDisconnect.Click += (s, e) =>
            {
                _contract.ShutDown();
                UpdateConnctStatus(false);
            };
            btnBind.Click += (s, e) =>
            {
                if (_isBind)
                {
                    _contract.UnbindRemoteClient();
                }
                else if (uint.TryParse(txtRemoteID.Text, out uint remoteID))
                {
                    _contract.BindRemoteClient(remoteID);
                }
                else
                {
                    OnMessageReceive(WriterStrings.CheckRemoteID);
                }
            };
            btnWrite.Click += (s, e) => Execute(true);
            btnRead.Click += (s, e) => Execute(false);
        }

        public string ServerIP { get { return txtServerIP.Text; } }

        public int ServerPort { get { return int.Parse(txtServerPort.Text); } }

        private void Execute(bool isWrite)
        {
            _contract.McuType = (McuSeriesType)cmbMcuType.SelectedItem;
            // 命令由 Global.ConfigurationPara 生成，先取该系列芯片页上的当前设置(烧录位、注释、选项)；取不到(如值无法转换)时按钮保持原状
            _chipPages[_contract.McuType].UpdateConfigurationParam();
            SetRunningState(false);
            if (isWrite)
            {
                _contract.SyncExecuteWrite();
            }
            else
            {
                _contract.SyncExecuteRead();
            }
        }

        /// <summary>
        /// 各回调来自套接字线程，切换到界面线程执行（窗体已关闭则不再显示）
        /// </summary>
        private void UI(Action action)
        {
            if (!IsHandleCreated)
            {
                return;
            }
            if (InvokeRequired)
            {
                BeginInvoke(action);
            }
            else
            {
                action();
            }
        }

        public void UpdateConnctStatus(bool isConnected)
        {
            UI(() =>
            {
                lblStatus.Text = isConnected ? WriterStrings.ServerConnected : WriterStrings.ServerNotConnected;
                btnConnect.Enabled = rbLocal.Enabled = rbRemote.Enabled = !isConnected;
                btnDisconnect.Enabled = isConnected;
                btnBind.Enabled = isConnected && rbLocal.Checked;
                if (!isConnected)
                {
                    SetBtnBindState(false);
                }
            });
        }

        public void OnMessageReceive(string msg)
        {
            UI(() => txtLog.AppendText(msg + Environment.NewLine));
        }

        public void InitClientID(uint id)
        {
            UI(() => lblClientID.Text = "ID: " + id);
        }

        public void SetBtnBindState(bool isBind)
        {
            _isBind = isBind;
            UI(() =>
            {
                btnBind.Text = isBind ? WriterStrings.Unbind : WriterStrings.Bind;
                SetRunningState(isBind);
            });
        }

        public void SetRunningState(bool isEnabled)
        {
            UI(() => btnWrite.Enabled = btnRead.Enabled = isEnabled && _isBind);
        }

        public void OnUpdateProgressBar(int value)
        {
            UI(() => pbProgress.Value = value);
        }
    }
}

/*
 * Runs a Windows Forms tool that logs an engineer in to a management server over HTTP, lists the
 * returned devices by project, and bridges one chosen device to local KNXnet/IP traffic through a
 * message-queue connection (RbtMQ). The login reply is split on ';' and then ',' into DeviceInfo
 * records. Those records fill the project combo and the six-column device list view, whose
 * sub-items 2, 4 and 5 hold the device id, connection text and ping. Connecting creates one RbtMQ
 * for a device id plus a knxudp endpoint: KNX frames go out through the queue, and queue messages
 * come back Base64 text dispatched on their second byte. The base timer refreshes counters and
 * sends heartbeats. The 50 ms repeat timer resends the last firmware packet when it is not
 * acknowledged. A background thread can also visit every listed device in turn.
 */
using System;
using System.Text;
using System.Data;
using System.Drawing;
using System.Windows.Forms;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Threading;

using ProjectManager.Json;
using ProjectManager.PDriver;

namespace Demo1
{
    public partial class main : Form
    {
        /// <summary>
        /// Connection states for the bridge; mConnectState holds one of them, but the shown code
        /// never assigns or reads it.
        /// </summary>
        enum BRIDGE_CONNECT_STATE{TEST,BREAK,CONNECTING,SUCCESS };
        /// <summary>
        /// Frames sent to the device. Incremented for forwarded KNX frames, test commands and
        /// firmware packets; it is not displayed here, because the status bar shows the queue
        /// object's own counters.
        /// </summary>
        private int mPCToDeviceCnt = 0;
        private int mPCFromDeviceCnt = 0;

        /// <summary>
        /// Local KNXnet/IP endpoint. It exists only while a device is connected through the menu,
        /// and is replaced by each call to Init_knxnetip.
        /// </summary>
        private knxudp MyKnxUDP;
        /// <summary>
        /// The single current queue connection. Its mDeviceUid identifies which list row counts as
        /// connected for pings and speed tests.
        /// </summary>
        private RbtMQ mMyRabbitMQ;

        private bool UserLoginStatus = false;

        private User_CONFIG mUserCfg;

        /// <summary>
        /// Set when a heartbeat reply with a version arrives and cleared on each new connection.
        /// testProcess polls it from the background thread to stop waiting early.
        /// </summary>
        private bool mHBAckFlag = false;
        private int mRepeatCnt = 0;

        //等待选择工程
        DeviceInfo[] mProjectDevList;
        /// <summary>
        /// Count of valid records in mProjectDevList. It can be lower than the array length because
        /// malformed records are skipped without leaving a gap.
        /// </summary>
        int mProjectDevCnt;
        /// <summary>
        /// Server clock in Unix seconds, taken from the login reply; GetDeviceAliveStatus measures
        /// device age against it.
        /// </summary>
        int ServerNowStamp;
        /// <summary>
        /// Used as a set of distinct project names, so only its keys matter; the stored value is
        /// always "1".
        /// </summary>
        Hashtable mProjectDesc;

        private double nPingTime;
        private double nStartStamp;

        /// <summary>
        /// 24-bit device version assembled from bytes 4..6 of a heartbeat reply; its low 16 bits
        /// are compared with mFrmCrc before an upgrade.
        /// </summary>
        private int mRemoteDevVersion = 0;
        /// <summary>
        /// Counts base-timer ticks between heartbeats. Connecting and sending a firmware packet
        /// reset it, which postpones the next heartbeat.
        /// </summary>
        private int heartBeatTimer = 0;
        private BRIDGE_CONNECT_STATE mConnectState;

        private bool mDeviceAliveFlag = false;

        string OpenPath;
        /// <summary>
        /// Fixed 1 MiB image buffer; Open_FrmFile fills it from offset 0 and records the used
        /// length in ReadBinSize.
        /// </summary>
        Byte[] ReadBinBuf = new Byte[1024*1024];
        long ReadBinSize;
        UInt32 mFrmCrc;
        String mFilePath;
        String mDirectoryPath;

        /// <summary>
        /// Up to 1024 prepared firmware packets. Byte 2 of each packet is overwritten with the
        /// current sequence number just before sending.
        /// </summary>
        private IAPDatas[] mIAPData = new IAPDatas[1024];
        private int mIAPDataCount;
        /// <summary>
        /// Index of the next packet to send. After a successful send it points one past the packet
        /// awaiting acknowledgement, so resends use index - 1.
        /// </summary>
        private int mIAPDataIndex;
        private byte mIAPSeqNo;
        /// <summary>
        /// Countdown in 50 ms repeat-timer ticks; 0 means no packet is awaiting acknowledgement.
        /// </summary>
        private int mRepeatTimer;

        /// <summary>
        /// Snapshot of device ids copied from the list view for the background test thread, so that
        /// thread never reads the list view itself.
        /// </summary>
        List<string> nDeviceUids = new List<string>();
        private Thread nThreadForTest;

        public main()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Timers are stopped first so no tick runs against connections being disposed.
        /// Environment.Exit then ends the process, including any test thread still running.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            tm_Repeat.Enabled = false;
            tm_baseTime.Enabled = false;

            close_AllConnection();
            Environment.Exit(0);
        }

        private void close_AllConnection()
        {
            if(MyKnxUDP!=null) MyKnxUDP.Dispose();
            if (mMyRabbitMQ != null)
            {
                mMyRabbitMQ.Dispose();
            }
        }

        /// <summary>
        /// Overwrites the server section of the user configuration with fixed values and persists
        /// it with serverWriteConfig.
        /// </summary>
        private void saveServerConfig()
        {
            mUserCfg.mServerConfig.password = "YOUR_MQ_PASSWORD";
            mUserCfg.mServerConfig.user = "root";
            mUserCfg.mServerConfig.serverUrl = "203.0.113.10";
            mUserCfg.mServerConfig.tlsEnable = false;
            mUserCfg.mServerConfig.path = "/";
            mUserCfg.serverWriteConfig();
        }

        private getDomainResult nMgmServerResult;

        /// <summary>
        /// Order matters here. The list view columns must exist before any rows are added, the
        /// saved company and user names prefill the login boxes, and check_server_url resolves the
        /// management host that later HTTP posts depend on.
        /// </summary>
        private void Form1_Load(object sender, EventArgs e)
        {
            FormClosing += new FormClosingEventHandler(Form1_FormClosing);
            Init_DeviceListView();
            mUserCfg = new User_CONFIG();
            if (mUserCfg.Json_ReadConfig())
            {
                tb_Company.Text = mUserCfg.UserData.Company;
                tb_User.Text = mUserCfg.UserData.User;
            }
            if(!mUserCfg.serverReadConfig())
            {
                MessageBox.Show("服务器配置丢失，请检查配置文件！");
            }
            check_server_url();
        }

        /// <summary>
        /// Any previous endpoint is disposed before a new one is made, so only one KNX endpoint
        /// receives frames at a time. The counter labels are reset here, and the base timer later
        /// overwrites them with the queue's own counts.
        /// </summary>
        private void Init_knxnetip()
        {
            if (MyKnxUDP != null)
            {
                MyKnxUDP.Dispose();
            }
            MyKnxUDP = new knxudp();
            MyKnxUDP.On_KnxDataIn += this.MyKnxUDP_On_KnxDataIn;
            tssl_KnxUdpStatus.Text = MyKnxUDP.ConnectMsg;
            tssl_HTxCnt.Text = "HTX:0";
            tssl_HRxCnt.Text = "HRX:0";
        }
        /// <summary>
        /// The handler is detached before disposal so a late frame cannot be forwarded to the
        /// queue.
        /// </summary>
        private void Deinit_knxnetip()
        {
            if (MyKnxUDP != null)
            {
                MyKnxUDP.On_KnxDataIn -= this.MyKnxUDP_On_KnxDataIn;
                MyKnxUDP.Dispose();
            }
            tssl_KnxUdpStatus.Text = "knxNetIP已断开";
        }

        /// <summary>
        /// Forwards each local KNX frame to the connected device. It returns 1 when the frame was
        /// handed to the queue, and 0 when there is no queue or the queue reports a nonzero
        /// ErrorCode.
        /// </summary>
        private int MyKnxUDP_On_KnxDataIn(Byte[] arg)
        {
            if (mMyRabbitMQ == null) return 0;
            if (mMyRabbitMQ.ErrorCode != 0) return 0;

            mPCToDeviceCnt++;
            mMyRabbitMQ.SendBytesDataToDevice(arg);
            return 1;
        }

        /// <summary>
        /// Posts form-encoded text to the management host stored in nMgmServerResult and splits the
        /// reply on ';'. Field 0 is the status and field 1 the message or data, so check_server_url
        /// must have succeeded first.
        /// </summary>
        private string[] PostDataToServer(string pPostData)
        {
            return WebPostGet.PostData("http://" + nMgmServerResult.result + "/bridge/manage.php", pPostData).Split(';');
        }

        /// <summary>
        /// Resolves the management host through a lookup service and shows it in the status bar.
        /// Both a failed lookup and any exception show the same message and return false.
        /// </summary>
        private bool check_server_url()
        {
            try
            {
                nMgmServerResult = jsondecode.decodeGetDomainResult(WebPostGet.urlGetData("http://config.ixtarix.example/domain/getdm?urltype=ip2mgm"));
                if (!nMgmServerResult.success)
                {
                    MessageBox.Show("获取管理服务器URL出错！");
                    return false;
                }
                tssl_MgmUrl.Text = nMgmServerResult.result;
                return true;
            }
            catch
            {
                MessageBox.Show("获取管理服务器URL出错！");
                return false;
            }
        }

        /// <summary>
        /// Toggles between login and logout. On login, a reply with fewer than two fields is
        /// ignored silently, and a status other than "1" shows field 1 as the error. Only on
        /// success are the inputs locked and the device list unpacked. The saved config is
        /// rewritten only when the company or user differs from what was stored.
        /// </summary>
        private void button2_Click(object sender, EventArgs e)
        {
            if (!check_server_url()) return;

            if (!UserLoginStatus)
            {
                // The password is sent as a lowercase hex MD5 digest, and the company and user are
                // URL-escaped.
                string[] nLoginResult = PostDataToServer("action=engineer_login&company=" + Uri.EscapeDataString(tb_Company.Text.Trim()) + "&user=" + Uri.EscapeDataString(tb_User.Text.Trim()) + "&pwd=" + MD5Encrypt(tb_Pwd.Text.Trim()).ToLower());
                if (nLoginResult.Length < 2) return;
                if (nLoginResult[0] != "1")
                {
                    MessageBox.Show(nLoginResult[1]);
                    return;
                }

                tb_Pwd.ReadOnly = true;
                tb_User.ReadOnly = true;
                tb_Company.ReadOnly = true;

                Unpack_DeviceList(nLoginResult);
                UserLoginStatus = true;
                button2.Text = "注销";
                if (mUserCfg.UserData.Company != tb_Company.Text.Trim() || mUserCfg.UserData.User != tb_User.Text.Trim())
                {
                    mUserCfg.UserData.Company = tb_Company.Text.Trim();
                    mUserCfg.UserData.User = tb_User.Text.Trim();
                    mUserCfg.Json_WriteConfig();
                }
            }
            else
            {
                tb_Pwd.ReadOnly = false;
                tb_User.ReadOnly = false;
                tb_Company.ReadOnly = false;

                UserLoginStatus = false;
                button2.Text = "登陆";

                // Logout empties both lists; ListProjectDevice only appends projects, so without
                // this clear a second login would show duplicates.
                mProjectDesc = null;
                cb_ProjectList.Items.Clear();
                lv_DeviceList.Items.Clear();
            }
        }

        /// <summary>
        /// Reply layout: [0] status, [1] message, [2] server time, then comma-separated device
        /// records from [3] up to the second-to-last field; the last field is not read. For
        /// example, 7 fields give uploopcount 3, so records come from fields 3, 4 and 5.
        /// </summary>
        private void Unpack_DeviceList(String[] nResult)
        {
            if (nResult.Length < 5)
            {
                mProjectDevList = null;
                return;
            }

            ServerNowStamp = Int32.Parse(nResult[2]);

            int uploopcount = nResult.Length - 4;
            mProjectDevCnt = 0;
            mProjectDevList = new DeviceInfo[uploopcount];
            mProjectDesc = new Hashtable();
            String[] unpacklist;
            for (int index = 0; index < uploopcount; index++)
            {
                unpacklist = nResult[index + 3].Split(',');
                // Records without exactly six comma parts are skipped. They do not advance
                // mProjectDevCnt, so valid records stay packed at the front of the array.
                if (unpacklist.Length != 6)
                {
                    continue;
                }
                mProjectDevList[mProjectDevCnt].DeviceUid = unpacklist[0];
                mProjectDevList[mProjectDevCnt].DeviceDesc = unpacklist[1];
                mProjectDevList[mProjectDevCnt].ProjectDesc = unpacklist[2];
                mProjectDevList[mProjectDevCnt].CompanyDesc = unpacklist[3];
                mProjectDevList[mProjectDevCnt].nAliveTime = Int32.Parse(unpacklist[4]);
                mProjectDevList[mProjectDevCnt].LoginIP = unpacklist[5];
                mProjectDevCnt++;

                if (!mProjectDesc.Contains(unpacklist[2])) mProjectDesc.Add(unpacklist[2], "1");
            }

            ListProjectDevice();
        }

        /// <summary>
        /// Hashtable enumeration order is unspecified, so the project order in the combo need not
        /// match the server's order.
        /// </summary>
        private void ListProjectDevice()
        {
            if (mProjectDesc == null || mProjectDesc.Count == 0) return;

            foreach (DictionaryEntry d in mProjectDesc)
            {
                cb_ProjectList.Items.Add(d.Key);
            }

            // Setting SelectedIndex raises cb_ProjectList_SelectedIndexChanged, which already
            // fills the list view. The loop below then clears it and builds the same rows again.
            cb_ProjectList.SelectedIndex = 0;

            String nSelProjectDesc = cb_ProjectList.Items[cb_ProjectList.SelectedIndex].ToString();
            lv_DeviceList.Items.Clear();
            for (int index = 0; index < mProjectDevCnt; index++)
            {
                if (nSelProjectDesc != mProjectDevList[index].ProjectDesc) continue;

                ListViewItem lvi = new ListViewItem(mProjectDevList[index].DeviceDesc);
                lvi.SubItems.Add(mProjectDevList[index].CompanyDesc);
                lvi.SubItems.Add(mProjectDevList[index].DeviceUid);
                lvi.SubItems.Add(GetDateTime(mProjectDevList[index].nAliveTime).ToString("MM-dd HH:mm:ss"));
                lvi.SubItems.Add("Disconnected");
                lvi.SubItems.Add("-");

                lv_DeviceList.Items.Add(lvi);
            }

        }

        /// <summary>
        /// Reports a device as offline when its last alive time is more than 30 seconds behind the
        /// server clock. For example, server 1000 and device 960 give 40, which is offline, while
        /// 975 gives 25, which is online.
        /// </summary>
        private String GetDeviceAliveStatus(int timeStamp)
        {
            int mDeltaStamp = ServerNowStamp - timeStamp;
            if (mDeltaStamp > 30) return "掉线";
            return "在线";
        }

        /// <summary>
        /// Converts Unix seconds to local time by shifting the epoch into the local zone and adding
        /// the seconds. For example, 3600 gives the local time one hour after the epoch. The
        /// multiplication is done in long, so large int stamps do not overflow.
        /// </summary>
        DateTime GetDateTime(int timeStamp)
        {
            //大家注意这里的时区
            DateTime dtStart = TimeZone.CurrentTimeZone.ToLocalTime(new DateTime(1970, 1, 1));
            return dtStart.Add(new TimeSpan(timeStamp * TimeSpan.TicksPerSecond));
        }

        /// <summary>
        /// Column order is a contract: index 2 is the device id, 4 the "Connected"/"Disconnected"
        /// text and 5 the ping, and the handlers below address sub-items by these numbers.
        /// </summary>
        private void Init_DeviceListView()
        {
            lv_DeviceList.View = View.Details;
            lv_DeviceList.MultiSelect = false;
            lv_DeviceList.Columns.Add("设备描述", 120, HorizontalAlignment.Center);
            lv_DeviceList.Columns.Add("公司描述", 150, HorizontalAlignment.Center);
            lv_DeviceList.Columns.Add("设备识别码", 165, HorizontalAlignment.Center);
            lv_DeviceList.Columns.Add("登陆时间", 135, HorizontalAlignment.Center);
            lv_DeviceList.Columns.Add("连接情况", 100, HorizontalAlignment.Center);
            lv_DeviceList.Columns.Add("Ping", 50, HorizontalAlignment.Center);
            lv_DeviceList.DoubleClick += new EventHandler(this.lv_DeviceList_DoubleClick);
        }

        /// <summary>
        /// Hashes the text's bytes in the system default encoding and returns 32 uppercase hex
        /// characters with the dashes removed, for example "0A1B…" for the 16 digest bytes.
        /// </summary>
        public string MD5Encrypt(string strText)
        {
            var md5 = new System.Security.Cryptography.MD5CryptoServiceProvider();
            byte[] byteEnArray = Encoding.Default.GetBytes(strText);
            byte[] byteDeArray = md5.ComputeHash(byteEnArray);
            return BitConverter.ToString(byteDeArray).Replace("-", "");
        }

        private void button3_Click(object sender, EventArgs e)
        {
            tb_Pwd.ReadOnly = false;
            tb_User.ReadOnly = false;
            lv_DeviceList.Items.Clear();
            cb_ProjectList.Items.Clear();
        }

        /// <summary>
        /// Handles one queue message. ASCII text shorter than 3 characters is ignored. '?' is
        /// turned into '=', the Base64 padding character, before decoding. Byte 1 selects the kind:
        /// 0xE1 is a management reply whose byte 3 is 1 for a heartbeat with version or 2 for a
        /// firmware response, and 0x29 frames go to the local KNX tunnel client.
        /// </summary>
        private int mMyRabbitMQ_OnQueuesDataIn(Byte[] arg)
        {
            String mstr = Encoding.ASCII.GetString(arg);
            mstr = mstr.Replace('?', '=');
            Console.Write(mstr);

            if (mstr.Length < 3) return 0;

            byte[] nRecBytes = Convert.FromBase64String(mstr);
            mPCFromDeviceCnt++;
            printf_ReceiveData(nRecBytes);

            if (nRecBytes.Length < 2) return 0;

            switch (nRecBytes[1])
            {
                case 0xE1:
                    if (nRecBytes.Length < 4) break;
                    if (nRecBytes[3] == 1 && nRecBytes.Length >= 7)
                    {
                        // Ping is measured from the queue object's own mTestStamp, not from
                        // nStartStamp.
                        nPingTime = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds - mMyRabbitMQ.mTestStamp;
                        mHBAckFlag = true;

                        set_ping_time(nPingTime.ToString("0.00"));
                        // Version bytes are big-endian: bytes 01 02 03 give 0x010203, which is
                        // 66051.
                        mRemoteDevVersion = nRecBytes[4];
                        mRemoteDevVersion *= 256;
                        mRemoteDevVersion += nRecBytes[5];
                        mRemoteDevVersion *= 256;
                        mRemoteDevVersion += nRecBytes[6];
                        mDeviceAliveFlag = true;
                    }
                    if (nRecBytes[3] == 2)
                    {
                        IAP_DataResponseIn(nRecBytes);
                    }
                    break;
                case 0x29:
                    if (MyKnxUDP != null) MyKnxUDP.WriteDataToTunnelClient(nRecBytes);
                    break;
            }

            return 0;
        }

        private void button6_Click(object sender, EventArgs e)
        {
            nStartStamp = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds;

            if (mMyRabbitMQ == null) return;
            mMyRabbitMQ.SendTestCommand();
        }

        /// <summary>
        /// The designer leaves this timer at its default 100 ms interval, so the heartbeat fires
        /// when the counter reaches 151, about every 15 seconds. The version label shows six hex
        /// digits, for example 66051 as "010203".
        /// </summary>
        private void timer1_Tick(object sender, EventArgs e)
        {
            if (mMyRabbitMQ != null)
            {
                tssl_HTxCnt.Text = "HTX:" + mMyRabbitMQ.mTxCount;
                tssl_HRxCnt.Text = "HRX:" + mMyRabbitMQ.mRxCount;

                //心跳
                heartBeatTimer++;
                if (heartBeatTimer > 150)
                {
                    heartBeatTimer = 0;

                    // Heartbeats are skipped while the queue reports an error, but the counter
                    // still restarts.
                    if (mMyRabbitMQ.ErrorCode == 0)
                    {
                        mMyRabbitMQ.SendTestCommand();
                    }
                }                
            }

            tssl_Version.Text = mRemoteDevVersion.ToString("X6");
        }

        private void lv_DeviceList_SelectedIndexChanged(object sender, EventArgs e)
        {

        }

        private void lv_DeviceList_DoubleClick(object sender, EventArgs e)
        {
            selectDeviceTestSpeed();
        }

        /// <summary>
        /// Only the row whose id matches gets "Connected" and a fresh KNX endpoint. Every other row
        /// is marked "Disconnected", because only one queue connection exists at a time.
        /// </summary>
        private void 连接设备ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lv_DeviceList.SelectedItems.Count < 1) return;
            string nDeviceUid = lv_DeviceList.SelectedItems[0].SubItems[2].Text;
            //连接
            bool ret = connect_to_device(nDeviceUid);
            if (ret)
            {
                //改UI
                for (int i = 0; i < lv_DeviceList.Items.Count; i++)
                {
                    if (lv_DeviceList.Items[i].SubItems[2].Text == nDeviceUid)
                    {
                        lv_DeviceList.Items[i].SubItems[4].Text = "Connected";
                        //创建knxIP转发通道
                        Init_knxnetip();
                    }
                    else
                    {
                        lv_DeviceList.Items[i].SubItems[4].Text = "Disconnected";
                    }
                }
            }
        }

        /// <summary>
        /// Reuses the current queue when it is healthy and already bound to this id, and only
        /// reruns the speed test. Otherwise the old queue is disposed before a new one is built. A
        /// constructor exception or a nonzero ErrorCode returns false without subscribing. The 300
        /// ms sleep blocks the calling thread before the heartbeat state is reset and the first
        /// test command is sent.
        /// </summary>
        private bool connect_to_device(string pDeviceUid)
        {
            if (mMyRabbitMQ != null)
            {
                if (mMyRabbitMQ.ErrorCode == 0 && mMyRabbitMQ.mDeviceUid == pDeviceUid)
                {
                    RemoteDeviceTestSpeed(pDeviceUid);
                    return true;
                }
                mMyRabbitMQ.Dispose();
            }
            //创建rabbitmq队列，连接远程设备
            try
            {
                mMyRabbitMQ = new RbtMQ(pDeviceUid, mUserCfg.mServerConfig);
            }catch(Exception)
            {
                return false;
            }

            if (mMyRabbitMQ.ErrorCode != 0) return false;
            mMyRabbitMQ.OnQueuesDataIn += this.mMyRabbitMQ_OnQueuesDataIn;

            Thread.Sleep(300);
            //重启设备远程心跳检测
            heartBeatTimer = 0;
            mHBAckFlag = false;

            //执行测试程序
            RemoteDeviceTestSpeed(pDeviceUid);
            return true;
        }

        private void disconnect_to_device()
        {
            if (mMyRabbitMQ != null) mMyRabbitMQ.Dispose();
        }

        /// <summary>
        /// Acts only on a row already marked "Connected". It disposes the queue and the KNX
        /// endpoint, and clears the alive flag.
        /// </summary>
        private void 断开设备ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if (lv_DeviceList.SelectedItems.Count < 1) return;
            string nDeviceStatus = lv_DeviceList.SelectedItems[0].SubItems[4].Text;
            if (nDeviceStatus != "Connected") return;
            if (mMyRabbitMQ != null) mMyRabbitMQ.Dispose();
            Deinit_knxnetip();
            tssl_KnxUdpStatus.Text = "knxNetIP已断开";
            lv_DeviceList.SelectedItems[0].SubItems[4].Text = "Disconnected";
            mDeviceAliveFlag = false;
        }

        private void 测试速度ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            selectDeviceTestSpeed();
        }

        private void selectDeviceTestSpeed()
        {
            if (lv_DeviceList.SelectedItems.Count < 1) return;
            string nDeviceStatus = lv_DeviceList.SelectedItems[0].SubItems[4].Text;
            if (nDeviceStatus != "Connected") return;
            string nDeviceUid = lv_DeviceList.SelectedItems[0].SubItems[2].Text;

            RemoteDeviceTestSpeed(nDeviceUid);
        }
        /// <summary>
        /// Refuses unless the current queue is bound to this id. It blanks the ping column and
        /// clears the alive flag, and the reply later arrives through the 0xE1/1 branch of
        /// mMyRabbitMQ_OnQueuesDataIn, which fills the ping back in.
        /// </summary>
        private void RemoteDeviceTestSpeed(string pDeviceUid)
        {
            if (mMyRabbitMQ == null)
            {
                MessageBox.Show("该设备未链接，不能执行测试命令");
                return;
            }
            if (pDeviceUid != mMyRabbitMQ.mDeviceUid)
            {
                MessageBox.Show("该设备未链接，不能执行测试命令");
                return;
            }
            set_ping_time("-");
            mDeviceAliveFlag = false;
            nStartStamp = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds;
            mPCToDeviceCnt++;
            mMyRabbitMQ.SendTestCommand();
        }

        private void button4_Click(object sender, EventArgs e)
        {
            Init_knxnetip();
        }

        /// <summary>
        /// Copies the chosen file byte by byte into ReadBinBuf and remembers its folder for the
        /// next dialog. A file longer than the 1 MiB buffer makes the indexer throw, which lands in
        /// the catch and reports a read error.
        /// </summary>
        private bool Open_FrmFile()
        {
            String nFileShortName;

            OpenFileDialog theDialog = new OpenFileDialog();
            if (OpenPath == "") theDialog.InitialDirectory = "d:\\";
            else theDialog.InitialDirectory = OpenPath;

            theDialog.Filter = "Bin file (*.Bin)|*.Bin";
            theDialog.FilterIndex = 1;
            theDialog.RestoreDirectory = true;
            theDialog.Title = "Choose Image File";

            if (theDialog.ShowDialog() == DialogResult.OK)
            {
                mFilePath = theDialog.FileName;
                OpenPath = mFilePath;
                nFileShortName = Path.GetFileName(mFilePath);
                mDirectoryPath = Path.GetDirectoryName(mFilePath);
                try
                {
                    using (FileStream file = new FileStream(theDialog.FileName, FileMode.Open))
                    using (BinaryReader br = new BinaryReader(file))
                    {
                        ReadBinSize = br.BaseStream.Length;
                        br.BaseStream.Position = 0;
                        for (long i = 0; i < ReadBinSize; i++) ReadBinBuf[i] = br.ReadByte();
                    }
                    return true;
                }
                catch
                {
                    MessageBox.Show("Read error");
                    return false;
                }
            }
            return false;
        }

        /// <summary>
        /// Sends the packet at mIAPDataIndex and returns true so the caller advances the index.
        /// Past the last packet it reports completion and zeroes mRepeatTimer, which stops resends.
        /// The sequence number runs 1..200: from 0 the first send uses 1, and after 200 it wraps
        /// back to 1.
        /// </summary>
        private bool CarryOutUpgrade()
        {
            if(mMyRabbitMQ == null)
            {
                MessageBox.Show("该设备未链接，无法执行升级");
                return false;
            }

            if (mIAPDataIndex >= mIAPDataCount)
            {
                MessageBox.Show("固件升级结束");
                mIAPDataIndex = mIAPDataCount;
                mRepeatTimer = 0;
                return false;
            }

            mIAPSeqNo++;
            if (mIAPSeqNo > 200) mIAPSeqNo = 1;

            mIAPData[mIAPDataIndex].nData[2] = mIAPSeqNo; //Sequence number for firmware

            mMyRabbitMQ.SendBytesDataToDevice(mIAPData[mIAPDataIndex].nData);
            heartBeatTimer = 0;
            mPCToDeviceCnt++;
            // Arms a resend after 20 repeat ticks, which is 1 second at 50 ms per tick.
            mRepeatTimer = 20;
            return true;
        }

        /// <summary>
        /// Only a zero status at byte 4 sends and advances to the next packet. Any other value, or
        /// a reply shorter than 5 bytes, leaves the repeat timer to resend the packet awaiting
        /// acknowledgement.
        /// </summary>
        private void IAP_DataResponseIn(byte[] pData)
        {
            if (pData.Length < 5) return;
            if (pData[4] == 0)
            {
                if(CarryOutUpgrade()) mIAPDataIndex++;                
            }
        }

        private void printf_ReceiveData(byte[] pData)
        {
            String nAscString = "";
            for (int i = 0; i < pData.Length; i++)
            {
                nAscString += pData[i].ToString("X2") + " ";
            }
            Console.Write(nAscString + "\r\n");
        }

        /// <summary>
        /// Images under 1024 bytes are rejected. So is an image whose mFrmCrc equals the low 16
        /// bits of the device version; for example, version 0x010203 compares as 0x0203. Otherwise
        /// sending restarts from packet 0.
        /// </summary>
        private void doUpgradeToolStripMenuItem_Click(object sender, EventArgs e)
        {
            if(MessageBox.Show("请务必确认升级的固件是否与硬件匹配，否则可能造成设备无法运行的情况", "", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) return;

            if (ReadBinSize < 1024)
            {
                MessageBox.Show("固件长度太小，不能升级");
            }
            else if (mFrmCrc == (mRemoteDevVersion & 0xFFFF))
            {
                MessageBox.Show("固件版本一致，禁止升级");
            }
            else
            {
                mIAPDataIndex = 0;
                if (CarryOutUpgrade()) mIAPDataIndex++;
            }
        }
        /// <summary>
        /// 50毫秒，检查升级超时
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void tm_Repeat_Tick(object sender, EventArgs e)
        {
            // Counts down only while a packet is awaiting acknowledgement. On reaching zero it
            // resends index - 1, the last packet sent, and does not rearm, so at most one resend
            // follows each send.
            if (mRepeatTimer < 1) return;
            mRepeatTimer--;
            if (mRepeatTimer < 1)
            {
                mMyRabbitMQ.SendBytesDataToDevice(mIAPData[mIAPDataIndex - 1].nData);
            }
        }

        private void disconnectFromDeviceToolStripMenuItem_Click(object sender, EventArgs e)
        {

        }

        private void 上传工程ToolStripMenuItem_Click(object sender, EventArgs e)
        {
            OpenFileDialog theDialog = new OpenFileDialog();
            if (theDialog.ShowDialog() != DialogResult.OK) return;
            String mFilepath = theDialog.FileName;
            string nPostData;
        }

        private void 检查升级ToolStripMenuItem_Click(object sender, EventArgs e)
        {
                       
        }

        /// <summary>
        /// Rebuilds the device rows for the chosen project, always starting as "Disconnected" with
        /// no ping, whatever the real connection state.
        /// </summary>
        private void cb_ProjectList_SelectedIndexChanged(object sender, EventArgs e)
        {
            String nSelProjectDesc = cb_ProjectList.Items[cb_ProjectList.SelectedIndex].ToString();
            lv_DeviceList.Items.Clear();
            for (int index = 0; index < mProjectDevCnt; index++)
            {
                if (nSelProjectDesc != mProjectDevList[index].ProjectDesc) continue;

                ListViewItem lvi = new ListViewItem(mProjectDevList[index].DeviceDesc);
                lvi.SubItems.Add(mProjectDevList[index].CompanyDesc);
                lvi.SubItems.Add(mProjectDevList[index].DeviceUid);
                lvi.SubItems.Add(GetDateTime(mProjectDevList[index].nAliveTime).ToString("MM-dd HH:mm:ss"));
                lvi.SubItems.Add("Disconnected");
                lvi.SubItems.Add("-");

                lv_DeviceList.Items.Add(lvi);
            }
        }
        //test code;
        private void Button1_Click(object sender, EventArgs e)
        {
            // Refuses to start while a previous test thread is still alive.
            if (nThreadForTest != null)
            {
                if (nThreadForTest.IsAlive)
                {
                    MessageBox.Show("正在测试ing");
                    return;
                }
            }
            nDeviceUids = new List<string>();
            for (int i = 0; i < lv_DeviceList.Items.Count; i++)
            {
                nDeviceUids.Add(lv_DeviceList.Items[i].SubItems[2].Text);
                lv_DeviceList.Items[i].SubItems[4].Text = "Disconnected";
                lv_DeviceList.Items[i].SubItems[5].Text = "-";
            }
            
            //管理协议心跳告知断开
            Deinit_knxnetip();
            ThreadingForTest();
        }

        private void ThreadingForTest()
        {
            nThreadForTest = new Thread(new ThreadStart(testProcess));
            nThreadForTest.IsBackground = true;
            nThreadForTest.Start();
        }

        /// <summary>
        /// Runs on a background thread. For each id it connects, then polls every 100 ms until the
        /// heartbeat flag is set or 11 polls pass, about 1.1 seconds, and then disposes the queue.
        /// </summary>
        private void testProcess()
        {
            for (int i = 0; i < nDeviceUids.Count; i++)
            {
                connect_to_device(nDeviceUids[i]);
                int twait = 0;
                while(true)
                {
                    Thread.Sleep(100);
                    twait++;
                    if (twait > 10 || mHBAckFlag)
                    {
                        break;
                    }
                }
                disconnect_to_device();
            }
        }

        delegate void del_set_ping_time(string pInfo);
        /// <summary>
        /// May be called from the test thread, so it re-enters itself on the UI thread through
        /// Invoke. It then writes the ping text only into rows whose id matches the current queue.
        /// </summary>
        public void set_ping_time(string pInfo)
        {
            if (lv_DeviceList.InvokeRequired)
            {
                this.Invoke(new del_set_ping_time(set_ping_time), pInfo);
            }
            else
            {
                if (mMyRabbitMQ == null) return;
                for (int i = 0; i < lv_DeviceList.Items.Count; i++)
                {
                    if (mMyRabbitMQ.mDeviceUid != lv_DeviceList.Items[i].SubItems[2].Text) continue;
                    lv_DeviceList.Items[i].SubItems[5].Text = pInfo;
                }
            }
        }

        /// <summary>
        /// Opens an upgrade page on the resolved management host in the default browser; any
        /// failure to start it is ignored.
        /// </summary>
        private void ToolStripStatusLabel2_Click(object sender, EventArgs e)
        {
            try
            {
                System.Diagnostics.Process.Start("http://" + nMgmServerResult.result + "/ips/upgrade_2.php");
            }
            catch { }
        }
    }
}

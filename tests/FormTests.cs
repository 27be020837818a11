/*
 * Runs xUnit tests one after another on the test thread, because they share port 3671, the config
 * files in the application folder and the form's message handling. Each test gets a fresh fixture.
 * The constructor removes usercfg.json and starts a timer that harvests and closes every other
 * open form. Dispose tears down connections and the form. Helpers open the form, pump messages
 * while polling a condition, fill in the login fields, read list columns and select a device
 * before calling the connect handler. The expected projects, uids and version come from the stub
 * services' data.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using Demo1;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// Drives the real main form: shown (Form1_Load runs), handlers called by reflection, message boxes
    /// closed and their texts kept. Needs the broker and stubs/start.sh running, http_proxy pointing at the
    /// management server stand-in.
    /// </summary>
    public class FormTests : IDisposable
    {
        /// <summary>
        /// usercfg.json and servercfg.json are written, deleted and moved in this folder.
        /// </summary>
        static readonly string AppDir = AppDomain.CurrentDomain.SetupInformation.ApplicationBase;
        /// <summary>
        /// Collects every private string field of each closed dialog, with null stored as "". Tests
        /// assert it is empty or search it.
        /// </summary>
        readonly List<string> mDialogTexts = new List<string>();
        /// <summary>
        /// A Windows Forms timer fires on the thread that pumps messages, so it still runs inside a
        /// dialog's modal loop.
        /// </summary>
        readonly System.Windows.Forms.Timer mDialogCloser = new System.Windows.Forms.Timer();
        main mForm;

        public FormTests()
        {
            // File.Delete does not throw when the file is absent, so the first test needs no
            // special case.
            File.Delete(Path.Combine(AppDir, "usercfg.json"));
            mDialogCloser.Interval = 50;
            mDialogCloser.Tick += (s, e) =>
            {
                // ToList takes a snapshot, because Close changes Application.OpenForms while the
                // loop runs.
                foreach (Form dialog in Application.OpenForms.Cast<Form>().Where(f => !(f is main)).ToList())
                {
                    // Walks from the dialog's own type up to, but not including, Form, so fields
                    // declared by each subclass are read.
                    for (Type t = dialog.GetType(); t != typeof(Form); t = t.BaseType)
                        mDialogTexts.AddRange(t.GetFields(BindingFlags.Instance | BindingFlags.NonPublic)
                            .Where(fi => fi.FieldType == typeof(string)).Select(fi => (string)fi.GetValue(dialog) ?? ""));
                    dialog.Close();
                }
            };
            mDialogCloser.Start();
        }

        public void Dispose()
        {
            CloseForm();
            mDialogCloser.Dispose();
        }

        void CloseForm()
        {
            if (mForm != null)
            {
                Call("close_AllConnection");
                // The delegate is built for the same instance and method, so removing it unhooks
                // Form1_FormClosing and Close goes ahead without running it.
                mForm.FormClosing -= (FormClosingEventHandler)Delegate.CreateDelegate(typeof(FormClosingEventHandler), mForm, "Form1_FormClosing");
                mForm.Close();
            }
        }

        void Open()
        {
            mForm = new main();
            // Show raises Load, and the 300 ms pump lets load-time work and queued messages
            // finish.
            mForm.Show();
            Pump(() => false, 300);
        }

        void Call(string name)
        {
            MethodInfo m = typeof(main).GetMethod(name, BindingFlags.Instance | BindingFlags.NonPublic);
            // Event handlers get a null sender and EventArgs.Empty. Methods without parameters get
            // no arguments.
            m.Invoke(mForm, m.GetParameters().Length == 0 ? null : new object[] { null, EventArgs.Empty });
        }

        T Field<T>(string name)
        {
            // Designer controls are private fields. The cast throws if the field's type does not
            // match T.
            return (T)typeof(main).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(mForm);
        }

        static bool Pump(Func<bool> done, int ms)
        {
            // Polls about every 20 ms; DoEvents lets timers and form callbacks run meanwhile.
            for (DateTime end = DateTime.Now.AddMilliseconds(ms); DateTime.Now < end; Thread.Sleep(20))
            {
                Application.DoEvents();
                if (done()) return true;
            }
            // One last check after the deadline counts a condition met during the final sleep.
            // Pump(() => false, ms) is just a wait that keeps messages flowing.
            return done();
        }

        void Login(string password)
        {
            Field<TextBox>("tb_Company").Text = "demo";
            Field<TextBox>("tb_User").Text = "engineer";
            Field<TextBox>("tb_Pwd").Text = password;
            // button2 toggles: its text reads 注销 once logged in and 登陆 after logout.
            Call("button2_Click");
            Pump(() => false, 200);
        }

        string[] Column(int column)
        {
            // From the assertions, column 2 holds the uid, column 4 the connection state and
            // column 5 the ping value.
            return Field<ListView>("lv_DeviceList").Items.Cast<ListViewItem>().Select(i => i.SubItems[column].Text).ToArray();
        }

        void Connect(string uid)
        {
            ListView list = Field<ListView>("lv_DeviceList");
            // First throws if the uid is not listed. The connect menu handler then acts on the
            // selected row.
            list.Items.Cast<ListViewItem>().First(i => i.SubItems[2].Text == uid).Selected = true;
            Call("连接设备ToolStripMenuItem_Click");
        }

        [Fact]
        public void StartUpReadsUserAndServerConfig()
        {
            File.WriteAllText(Path.Combine(AppDir, "usercfg.json"), "{\"Company\":\"demo\",\"User\":\"engineer\"}");
            Open();
            Assert.Equal("demo", Field<TextBox>("tb_Company").Text);
            Assert.Equal("engineer", Field<TextBox>("tb_User").Text);
            // This address comes from servercfg.json, not from the user config.
            Assert.Equal("127.0.0.1:18080", Field<ToolStripStatusLabel>("tssl_MgmUrl").Text);
            Assert.Empty(mDialogTexts);
            CloseForm();

            string config = Path.Combine(AppDir, "servercfg.json");
            // Moving the file aside makes startup find no server config. The finally block
            // restores it even when the assertion fails.
            File.Move(config, config + ".off");
            try
            {
                Open();
                Assert.True(Pump(() => mDialogTexts.Any(t => t.Contains("服务器配置丢失")), 2000));
            }
            finally { File.Move(config + ".off", config); }
        }

        [Fact]
        public void LoginListsFirstProjectFiltersAndLogsOut()
        {
            Open();
            Login("knx123");
            Assert.Equal("注销", Field<Button>("button2").Text);
            ComboBox projects = Field<ComboBox>("cb_ProjectList");
            // Sorted, because the combo box's order is not part of the check.
            Assert.Equal(new[] { "Office", "Villa" }, projects.Items.Cast<object>().Select(o => o.ToString()).OrderBy(s => s));
            Assert.Equal(new[] { "KB10000001", "KB10000002" }, Column(2));
            Assert.Equal(new[] { "Disconnected", "Disconnected" }, Column(4));
            // Logging in saves the company name to usercfg.json.
            Assert.Contains("\"demo\"", File.ReadAllText(Path.Combine(AppDir, "usercfg.json")));

            projects.SelectedIndex = projects.Items.IndexOf("Villa");
            Assert.Equal(new[] { "KB20000001", "KB20000009" }, Column(2));

            Call("button2_Click");
            Assert.Equal("登陆", Field<Button>("button2").Text);
            // Logging out empties both the project list and the device list.
            Assert.Empty(projects.Items);
            Assert.Empty(Column(2));

            Field<TextBox>("tb_Company").Text = "Bauer & Sohn";
            // Logs in again with the password still left in tb_Pwd; the stub returns one device
            // for this company.
            Call("button2_Click");
            Assert.Equal(new[] { "KB30000001" }, Column(2));
        }

        [Fact]
        public void WrongPasswordShowsServerMessageAndKeepsFieldsEditable()
        {
            Open();
            Login("wrong");
            // Any dialog within 2 s counts; the form must then stay logged out with no devices.
            Assert.True(Pump(() => mDialogTexts.Count > 0, 2000));
            Assert.Equal("登陆", Field<Button>("button2").Text);
            Assert.False(Field<TextBox>("tb_Pwd").ReadOnly);
            Assert.Empty(Column(2));
        }

        [Fact]
        public void ConnectPingsDeviceAndShowsVersion()
        {
            Open();
            Login("knx123");
            Connect("KB10000002");
            // Only the selected second row changes to Connected.
            Assert.Equal(new[] { "Disconnected", "Connected" }, Column(4));
            // Column 5 shows "-" until a ping answer arrives.
            Assert.True(Pump(() => Column(5)[1] != "-", 3000), "no ping");
            Assert.True(Pump(() => Field<ToolStripStatusLabel>("tssl_Version").Text == "010204", 1000));

            Call("断开设备ToolStripMenuItem_Click");
            Assert.Equal("Disconnected", Column(4)[1]);
            Pump(() => false, 300);
            // Disconnecting must not raise any dialog.
            Assert.Empty(mDialogTexts);
        }

        [Fact]
        public void RefusedBrokerLeavesDeviceDisconnected()
        {
            Open();
            Login("knx123");
            object config = Field<object>("mUserCfg");
            FieldInfo serverField = config.GetType().GetField("mServerConfig");
            object server = serverField.GetValue(config);
            server.GetType().GetField("password").SetValue(server, "not-the-password");
            // Written back because, if Server_Config is a value type, GetValue returns a boxed
            // copy and changing it alone would not reach the form.
            serverField.SetValue(config, server);

            Connect("KB10000001");
            // With the broker refusing the password, both rows stay Disconnected and no ping is
            // shown.
            Assert.Equal(new[] { "Disconnected", "Disconnected" }, Column(4));
            Assert.Equal("-", Column(5)[0]);
        }

        [Fact]
        public void TunnelForwardsFramesBothWays()
        {
            Open();
            Login("knx123");
            Connect("KB10000001");
            Assert.Equal("knxNetIP已打开", Field<ToolStripStatusLabel>("tssl_KnxUdpStatus").Text);

            // Port 0 lets the system pick a free local port for the fake client.
            using (UdpClient client = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                IPEndPoint server = new IPEndPoint(IPAddress.Loopback, 3671);
                int port = ((IPEndPoint)client.Client.LocalEndPoint).Port;
                byte[] hpai = { 8, 1, 127, 0, 0, 1, (byte)(port >> 8), (byte)port };
                Action<ushort, byte[]> send = (service, body) =>
                {
                    // Only byte 5 holds the length, which works because every body here is under
                    // 250 bytes.
                    byte[] frame = new byte[] { 6, 0x10, (byte)(service >> 8), (byte)service, 0, (byte)(6 + body.Length) }.Concat(body).ToArray();
                    client.Send(frame, frame.Length, server);
                };
                Func<byte[]> receive = () =>
                {
                    // Waits while pumping messages, so form callbacks keep running until a
                    // datagram arrives.
                    Assert.True(Pump(() => client.Available > 0, 3000), "no frame from the tunnel");
                    IPEndPoint from = null;
                    return client.Receive(ref from);
                };

                // 6 + 8 + 8 + 4 bytes of CRI (length 4, tunnel connection 4, layer 2, reserved) is
                // exactly the 26-byte minimum.
                send(0x0205, hpai.Concat(hpai).Concat(new byte[] { 4, 4, 2, 0 }).ToArray());
                byte[] response = receive();
                Assert.Equal(new byte[] { 0x02, 0x06 }, response.Skip(2).Take(2));
                // Byte 6 of the response is the channel id and byte 7 the status.
                Assert.Equal(0, response[7]);
                byte channel = response[6];

                byte[] groupWrite = { 0x11, 0x00, 0xBC, 0xE0, 0x11, 0xFF, 0x08, 0x01, 0x01, 0x00, 0x81 };
                // Connection header (length 4, channel, sequence 0, reserved) followed by the
                // cEMI.
                send(0x0420, new byte[] { 4, channel, 0, 0 }.Concat(groupWrite).ToArray());
                byte[] ack = receive();
                // Ack: service 0x0421, total length 10, then length 4, channel, echoed sequence 0,
                // status 0.
                Assert.Equal(new byte[] { 0x04, 0x21, 0, 10, 4, channel, 0, 0 }, ack.Skip(2));

                byte[] back = receive();
                Assert.Equal(new byte[] { 0x04, 0x20 }, back.Skip(2).Take(2));
                // Skipping the 6-byte header and the 4-byte connection header leaves the cEMI.
                // Only its first byte is expected to differ from what was sent.
                Assert.Equal(new byte[] { 0x29 }.Concat(groupWrite.Skip(1)), back.Skip(10));
            }

            Call("断开设备ToolStripMenuItem_Click");
            Assert.Equal("knxNetIP已断开", Field<ToolStripStatusLabel>("tssl_KnxUdpStatus").Text);
            Connect("KB10000001");
            // Reconnecting shows the opened text again, so a second tunnel can start after the
            // first one closes.
            Assert.Equal("knxNetIP已打开", Field<ToolStripStatusLabel>("tssl_KnxUdpStatus").Text);
        }
    }
}

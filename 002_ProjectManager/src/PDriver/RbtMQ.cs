using System;
using System.Text;
using RabbitMQ.Client;
using RabbitMQ.Client.Events;
using ProjectManager.Json;

namespace ProjectManager.PDriver
{
    /// <summary>
    /// One connection to a remote device through the RabbitMQ broker. Frames to the device go to
    /// the queue "&lt;uid&gt;.down", frames from it come on "&lt;uid&gt;.up". A message body is the
    /// frame in Base64 with '=' written as '?'.
    /// </summary>
    class RbtMQ
    {
        const string ToDeviceQueue = "{0}.down";
        const string FromDeviceQueue = "{0}.up";

        public delegate int QueuesDataIn(Byte[] pData);
        public event QueuesDataIn OnQueuesDataIn;

        public string mDeviceUid;
        public int mTxCount;
        public int mRxCount;
        /// <summary>Time in milliseconds when the last test command went out.</summary>
        public double mTestStamp;
        /// <summary>0 while connected; 1 when the broker refused or could not be reached, or after Dispose.</summary>
        public int ErrorCode = 1;

        IConnection mConnection;
        IModel mChannel;
        byte mTestSeqNo;

        public RbtMQ(string pDeviceUid, User_CONFIG.Server_Config pServerConfig)
        {
            mDeviceUid = pDeviceUid;
            ConnectionFactory factory = new ConnectionFactory();
            factory.HostName = pServerConfig.serverUrl;
            factory.UserName = pServerConfig.user;
            factory.Password = pServerConfig.password;
            factory.VirtualHost = pServerConfig.path;
            factory.Ssl.Enabled = pServerConfig.tlsEnable;
            factory.Ssl.ServerName = pServerConfig.serverUrl;
            try
            {
                mConnection = factory.CreateConnection();
                mChannel = mConnection.CreateModel();
                mChannel.QueueDeclare(string.Format(ToDeviceQueue, pDeviceUid), false, false, false, null);
                string fromQueue = string.Format(FromDeviceQueue, pDeviceUid);
                mChannel.QueueDeclare(fromQueue, false, false, false, null);
                // Answers left from an earlier connection would be taken for answers to this one.
                mChannel.QueuePurge(fromQueue);
                EventingBasicConsumer consumer = new EventingBasicConsumer(mChannel);
                consumer.Received += Consumer_Received;
                mChannel.BasicConsume(fromQueue, true, consumer);
                ErrorCode = 0;
            }
            catch (Exception)
            {
                Dispose();
            }
        }

        void Consumer_Received(object sender, BasicDeliverEventArgs e)
        {
            mRxCount++;
            QueuesDataIn handler = OnQueuesDataIn;
            if (handler != null) handler(e.Body.ToArray());
        }

        public void SendBytesDataToDevice(byte[] pData)
        {
            if (ErrorCode != 0) return;
            byte[] body = Encoding.ASCII.GetBytes(Convert.ToBase64String(pData).Replace('=', '?'));
            try
            {
                lock (mChannel)
                {
                    mChannel.BasicPublish("", string.Format(ToDeviceQueue, mDeviceUid), null, body);
                }
                mTxCount++;
            }
            catch (Exception)
            {
                Dispose();
            }
        }

        /// <summary>
        /// Asks the device for its version: byte 1 = 0xE1, byte 2 = sequence number, byte 3 = 1.
        /// </summary>
        public void SendTestCommand()
        {
            mTestSeqNo++;
            mTestStamp = new TimeSpan(DateTime.Now.Ticks).TotalMilliseconds;
            SendBytesDataToDevice(new byte[] { 0, 0xE1, mTestSeqNo, 1 });
        }

        public void Dispose()
        {
            ErrorCode = 1;
            try
            {
                if (mChannel != null) mChannel.Close();
                if (mConnection != null) mConnection.Close();
            }
            catch (Exception) { }
            mChannel = null;
            mConnection = null;
        }
    }
}

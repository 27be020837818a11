/*
 * Binds a UDP socket to the loopback address and reads KNXnet/IP frames on a background thread,
 * dispatching each by the service type in its header. A connect request sets the client's data
 * endpoint, moves to a new channel id and resets the outgoing sequence counter. A disconnect for
 * that channel clears the endpoint, which stops both forwarding directions.
 * WriteDataToTunnelClient runs on the caller's thread and shares mClientDataEP, mChannelId and
 * mSendSeqNo with the receive thread. Dispose closes the socket, which makes the blocked Receive
 * fail and ends the loop.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace Demo1
{
    /// <summary>
    /// KNXnet/IP tunnelling server for one client on UDP port 3671. Each cEMI frame from the client
    /// is raised by On_KnxDataIn; device frames are written back to the client.
    /// </summary>
    class knxudp
    {
        /// <summary>
        /// HandleFrame ignores the int the handler returns.
        /// </summary>
        public delegate int KnxDataIn(Byte[] pData);
        public event KnxDataIn On_KnxDataIn;

        /// <summary>
        /// The constructor sets this once, to tell whether port 3671 could be bound.
        /// </summary>
        public string ConnectMsg;

        const int KnxPort = 3671;
        const ushort CONNECT_REQUEST = 0x0205, CONNECT_RESPONSE = 0x0206;
        const ushort CONNECTIONSTATE_REQUEST = 0x0207, CONNECTIONSTATE_RESPONSE = 0x0208;
        const ushort DISCONNECT_REQUEST = 0x0209, DISCONNECT_RESPONSE = 0x020A;
        const ushort TUNNELLING_REQUEST = 0x0420, TUNNELLING_ACK = 0x0421;
        /// <summary>
        /// Sent high byte first in the connect response's CRD.
        /// </summary>
        const ushort IndividualAddress = 0x11FF; // 1.1.255

        /// <summary>
        /// Stays null when binding fails, which is why WriteDataToTunnelClient and Dispose check
        /// it.
        /// </summary>
        UdpClient mUdp;
        /// <summary>
        /// Null means no tunnel is open; IsOwnChannel and WriteDataToTunnelClient both test it.
        /// </summary>
        IPEndPoint mClientDataEP;
        /// <summary>
        /// Only the channel of the latest connect is accepted; each new connect makes the earlier
        /// client's channel stale.
        /// </summary>
        byte mChannelId;
        /// <summary>
        /// Counts frames sent to the client; as a byte it wraps from 255 to 0.
        /// </summary>
        byte mSendSeqNo;

        public knxudp()
        {
            try
            {
                // Only local clients can reach a loopback binding. If the port is taken, no thread
                // starts.
                mUdp = new UdpClient(new IPEndPoint(IPAddress.Loopback, KnxPort));
                Thread receiver = new Thread(ReceiveProcess);
                // A background thread does not keep the process alive after the form closes.
                receiver.IsBackground = true;
                receiver.Start();
                ConnectMsg = "knxNetIP已打开";
            }
            catch (SocketException)
            {
                ConnectMsg = "knxNetIP端口打开失败";
            }
        }

        void ReceiveProcess()
        {
            while (true)
            {
                IPEndPoint remote = new IPEndPoint(IPAddress.Any, 0);
                byte[] frame;
                try
                {
                    // A SocketException, such as a reset reported after a send to a closed client
                    // port, only skips this datagram. Any other exception ends the thread.
                    frame = mUdp.Receive(ref remote);
                }
                catch (SocketException) { continue; }
                catch (Exception) { return; } // closed by Dispose
                // Bytes 0–1 must be header length 6 and protocol version 0x10. The total length in
                // bytes 4–5 is not checked.
                if (frame.Length < 6 || frame[0] != 0x06 || frame[1] != 0x10) continue;
                // The service type is big-endian: bytes 0x04, 0x20 give 0x0420.
                HandleFrame((ushort)(frame[2] << 8 | frame[3]), frame, remote);
            }
        }

        void HandleFrame(ushort pService, byte[] pFrame, IPEndPoint pRemote)
        {
            switch (pService)
            {
                case CONNECT_REQUEST:
                    // 26 bytes = 6 header + 8 control HPAI + 8 data HPAI (offset 14) + 4 CRI.
                    if (pFrame.Length < 26) return;
                    IPEndPoint dataEP = ReadHPAI(pFrame, 14);
                    mClientDataEP = (dataEP.Port == 0 || dataEP.Address.Equals(IPAddress.Any)) ? pRemote : dataEP;
                    mChannelId++;
                    // Zero is skipped on wrap: 255 goes to 0 and then to 1.
                    if (mChannelId == 0) mChannelId = 1;
                    mSendSeqNo = 0;
                    IPEndPoint local = (IPEndPoint)mUdp.Client.LocalEndPoint;
                    byte[] ip = local.Address.GetAddressBytes();
                    // The body holds the channel, status 0, this socket's HPAI (length 8, UDP code
                    // 1, IP, big-endian port, so 3671 becomes 0x0E 0x57), then a 4-byte CRD with
                    // the individual address.
                    Send(CONNECT_RESPONSE, pRemote, mChannelId, 0,
                        0x08, 0x01, ip[0], ip[1], ip[2], ip[3], (byte)(local.Port >> 8), (byte)local.Port,
                        0x04, 0x04, IndividualAddress >> 8, IndividualAddress & 0xFF);
                    break;
                case CONNECTIONSTATE_REQUEST:
                    if (pFrame.Length < 8) return;
                    // Echoes the channel with status 0 for the current open tunnel, otherwise
                    // 0x21.
                    Send(CONNECTIONSTATE_RESPONSE, pRemote, pFrame[6], (byte)(IsOwnChannel(pFrame[6]) ? 0 : 0x21));
                    break;
                case DISCONNECT_REQUEST:
                    if (pFrame.Length < 8) return;
                    // The answer is always status 0; only the current channel actually closes the
                    // tunnel.
                    Send(DISCONNECT_RESPONSE, pRemote, pFrame[6], 0);
                    if (IsOwnChannel(pFrame[6])) mClientDataEP = null;
                    break;
                case TUNNELLING_REQUEST:
                    // Connection header: length at 6, channel at 7, sequence at 8, reserved at 9,
                    // cEMI from 10. So 12 bytes allows a 2-byte cEMI at minimum.
                    if (pFrame.Length < 12 || !IsOwnChannel(pFrame[7])) return;
                    // Ack body: length 4, channel, the echoed sequence, status 0. It goes out
                    // before the event fires.
                    Send(TUNNELLING_ACK, pRemote, 0x04, pFrame[7], pFrame[8], 0);
                    // The device frame is one lead byte, the tunnel's channel id, then the cEMI.
                    byte[] deviceFrame = new byte[pFrame.Length - 9];
                    deviceFrame[0] = mChannelId;
                    // A 21-byte request (6 + 4 + 11 cEMI) gives a 12-byte device frame.
                    Array.Copy(pFrame, 10, deviceFrame, 1, pFrame.Length - 10);
                    // Copying the handler to a local keeps the null check and the call on the same
                    // delegate.
                    KnxDataIn handler = On_KnxDataIn;
                    if (handler != null) handler(deviceFrame);
                    break;
            }
        }

        bool IsOwnChannel(byte pChannelId)
        {
            return mClientDataEP != null && pChannelId == mChannelId;
        }

        /// <summary>
        /// An HPAI is length, protocol code, 4 IP bytes and a big-endian port. The first two bytes
        /// are not checked.
        /// </summary>
        static IPEndPoint ReadHPAI(byte[] pFrame, int pOffset)
        {
            byte[] ip = new byte[4];
            Array.Copy(pFrame, pOffset + 2, ip, 0, 4);
            return new IPEndPoint(new IPAddress(ip), pFrame[pOffset + 6] << 8 | pFrame[pOffset + 7]);
        }

        void Send(ushort pService, IPEndPoint pTarget, params byte[] pBody)
        {
            // The length in bytes 4–5 counts the header too: a 2-byte body gives 0x00 0x08.
            byte[] frame = new byte[6 + pBody.Length];
            frame[0] = 0x06;
            frame[1] = 0x10;
            frame[2] = (byte)(pService >> 8);
            frame[3] = (byte)pService;
            frame[4] = (byte)(frame.Length >> 8);
            frame[5] = (byte)frame.Length;
            Array.Copy(pBody, 0, frame, 6, pBody.Length);
            try
            {
                // Send failures are ignored, so callers get no error.
                mUdp.Send(frame, frame.Length, pTarget);
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Sends a device frame (lead byte, then cEMI) to the connected client as a TUNNELLING_REQUEST.
        /// </summary>
        public void WriteDataToTunnelClient(byte[] pDeviceFrame)
        {
            // The field is read once, so a disconnect on the receive thread cannot null it between
            // the check and the send.
            IPEndPoint client = mClientDataEP;
            // The frame needs a lead byte plus at least one cEMI byte.
            if (client == null || mUdp == null || pDeviceFrame.Length < 2) return;
            // The body is a 4-byte connection header plus the cEMI (the frame minus its lead
            // byte); body[3] stays 0 as the reserved byte.
            byte[] body = new byte[3 + pDeviceFrame.Length];
            body[0] = 0x04;
            body[1] = mChannelId;
            // Post-increment: the first frame after a connect carries 0.
            body[2] = mSendSeqNo++;
            // The device's lead byte is dropped. A 12-byte device frame makes a 15-byte body and a
            // 21-byte datagram.
            Array.Copy(pDeviceFrame, 1, body, 4, pDeviceFrame.Length - 1);
            Send(TUNNELLING_REQUEST, client, body);
        }

        public void Dispose()
        {
            if (mUdp != null) mUdp.Close();
        }
    }
}

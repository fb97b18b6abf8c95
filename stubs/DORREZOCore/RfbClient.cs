// Replacement of the native DORREZO core (stand-in, written in C#): the RFB client (RFC 6143)
// behind one device. Protocol 3.3, 3.7 and 3.8; security None and VNC Authentication; 32-bit
// true colour; Raw encoding and the DesktopSize pseudo-encoding; pointer and key events.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;

namespace dorrezo
{
    public class RfbClient
    {
        const int ENCODING_RAW = 0;
        const int ENCODING_DESKTOP_SIZE = -223;
        const int CONNECT_TIMEOUT_MS = 5000;
        const int IDLE_POLL_MS = 2000;     //a quiet link is asked for one pixel after this long
        const int IDLE_POLLS_ALLOWED = 3;  //unanswered asks before the link counts as lost

        readonly Core mCore;
        public readonly int mDeviceID;
        public readonly int mConnectionID;
        public string mHost;
        readonly string mHostTag;

        readonly object mLock = new object();
        TcpClient mTcp;
        Stream mStream;
        int mGeneration;   //each connect or close starts a new one; older threads then stay quiet
        int mWidth, mHeight;

        public RfbClient(Core theCore, int theDeviceID, int theConnectionID, string theHost, string theHostTag)
        {
            mCore = theCore;
            mDeviceID = theDeviceID;
            mConnectionID = theConnectionID;
            mHost = theHost;
            mHostTag = theHostTag;
        }

        #region Connect and close
        public void Connect(int thePort, string thePassword)
        {
            int aGeneration;
            lock (mLock)
            {
                if (mTcp != null) { mTcp.Close(); }
                mTcp = null;
                mStream = null;
                aGeneration = ++mGeneration;
            }
            Thread aThread = new Thread(() => Run(aGeneration, mHost, thePort, thePassword));
            aThread.IsBackground = true;
            aThread.Start();
        }

        public void Close()
        {
            lock (mLock)
            {
                mGeneration++;
                if (mTcp != null) { mTcp.Close(); }
                mTcp = null;
                mStream = null;
            }
        }

        bool IsCurrent(int theGeneration)
        {
            lock (mLock) { return theGeneration == mGeneration; }
        }

        CoreMessage NewMessage(EMessageType theType)
        {
            CoreMessage aMessage = new CoreMessage(theType, mDeviceID);
            aMessage.mConnectionID = mConnectionID;
            return aMessage;
        }

        void Run(int theGeneration, string theHost, int thePort, string thePassword)
        {
            TcpClient aTcp = new TcpClient(AddressFamily.InterNetwork);
            string aHostName = string.IsNullOrEmpty(mHostTag) ? theHost : mHostTag;
            string anAddress = null;
            EStatusType aStatus;
            try
            {
                IPAddress anIP = Resolve(theHost, ref aHostName);
                anAddress = anIP.ToString();
                lock (mLock)
                {
                    if (theGeneration != mGeneration) { return; }
                    mTcp = aTcp;
                }
                if (!aTcp.ConnectAsync(anIP, thePort).Wait(CONNECT_TIMEOUT_MS)) { throw new TimeoutException(); }
                aTcp.ReceiveTimeout = IDLE_POLL_MS * IDLE_POLLS_ALLOWED;
                aStatus = Handshake(aTcp.GetStream(), thePassword);
            }
            catch (Exception)
            {
                aStatus = EStatusType.eConnectFailed;
            }

            lock (mLock)
            {
                if (theGeneration != mGeneration) { aTcp.Close(); return; }
                if (aStatus == EStatusType.eSuccess) { mStream = aTcp.GetStream(); }
            }
            CoreMessage aResponse = NewMessage(EMessageType.eConnectResponse);
            aResponse.mStatus = aStatus;
            aResponse.mHostName = aHostName;
            aResponse.mIPAddress = anAddress;
            mCore.Post(aResponse);
            if (aStatus != EStatusType.eSuccess)
            {
                aTcp.Close();
                return;
            }
            PostResize();

            try
            {
                SendUpdateRequest(false, 0, 0, mWidth, mHeight);
                ReadUpdates(aTcp.Client, aTcp.GetStream(), theGeneration);
            }
            catch (Exception)
            {
            }
            lock (mLock)
            {
                if (theGeneration != mGeneration) { return; }
                mGeneration++;
                mTcp = null;
                mStream = null;
            }
            aTcp.Close();
            CoreMessage aLost = NewMessage(EMessageType.eDeviceDisconnected);
            aLost.mStatus = EStatusType.eConnectionLost;
            mCore.Post(aLost);
        }

        /// <summary>
        /// An address is taken as it is, keeping the given name; a name is looked up.
        /// </summary>
        static IPAddress Resolve(string theHost, ref string theHostName)
        {
            IPAddress anIP;
            if (IPAddress.TryParse(theHost, out anIP)) { return anIP; }
            IPHostEntry anEntry = Dns.GetHostEntry(theHost);
            theHostName = anEntry.HostName;
            foreach (IPAddress aCandidate in anEntry.AddressList)
            {
                if (aCandidate.AddressFamily == AddressFamily.InterNetwork) { return aCandidate; }
            }
            throw new SocketException((int)SocketError.HostNotFound);
        }
        #endregion

        #region Handshake
        EStatusType Handshake(Stream theStream, string thePassword)
        {
            string aServerVersion = Encoding.ASCII.GetString(ReadBytes(theStream, 12));
            int aMinor = int.Parse(aServerVersion.Substring(8, 3));
            aMinor = aMinor >= 8 ? 8 : (aMinor == 7 ? 7 : 3);
            WriteBytes(theStream, Encoding.ASCII.GetBytes("RFB 003.00" + aMinor + "\n"));

            int aSecurityType;
            if (aMinor == 3)
            {
                aSecurityType = (int)ReadUInt32(theStream);
                if (aSecurityType == 0) { return Refusal(ReadString(theStream), EStatusType.eConnectFailed); }
            }
            else
            {
                byte[] aTypes = ReadBytes(theStream, ReadBytes(theStream, 1)[0]);
                if (aTypes.Length == 0) { return Refusal(ReadString(theStream), EStatusType.eConnectFailed); }
                aSecurityType = Array.IndexOf(aTypes, (byte)1) >= 0 ? 1 : (Array.IndexOf(aTypes, (byte)2) >= 0 ? 2 : 0);
                if (aSecurityType == 0) { return EStatusType.eConnectFailed; }
                if (aSecurityType == 2 && string.IsNullOrEmpty(thePassword)) { return EStatusType.eInvalidPassword; }
                WriteBytes(theStream, new byte[] { (byte)aSecurityType });
            }

            if (aSecurityType == 2)
            {
                if (string.IsNullOrEmpty(thePassword)) { return EStatusType.eInvalidPassword; }
                WriteBytes(theStream, EncryptChallenge(ReadBytes(theStream, 16), thePassword));
            }
            else if (aSecurityType != 1)
            {
                return EStatusType.eConnectFailed;
            }
            if (aSecurityType == 2 || aMinor == 8)
            {
                if (ReadUInt32(theStream) != 0)
                {
                    return Refusal(aMinor == 8 ? ReadString(theStream) : "", EStatusType.eInvalidPassword);
                }
            }

            WriteBytes(theStream, new byte[] { 1 });   //ClientInit, shared
            mWidth = ReadUInt16(theStream);
            mHeight = ReadUInt16(theStream);
            ReadBytes(theStream, 16);                  //the server's pixel format, replaced below
            ReadString(theStream);                     //desktop name

            byte[] aSetPixelFormat = new byte[20];
            aSetPixelFormat[4] = 32;                   //bits per pixel
            aSetPixelFormat[5] = 24;                   //depth
            aSetPixelFormat[6] = 0;                    //little endian
            aSetPixelFormat[7] = 1;                    //true colour
            aSetPixelFormat[9] = 255; aSetPixelFormat[11] = 255; aSetPixelFormat[13] = 255;
            aSetPixelFormat[14] = 16; aSetPixelFormat[15] = 8; aSetPixelFormat[16] = 0;
            WriteBytes(theStream, aSetPixelFormat);

            byte[] aSetEncodings = new byte[12];
            aSetEncodings[0] = 2;
            aSetEncodings[3] = 2;
            PutInt32(aSetEncodings, 4, ENCODING_RAW);
            PutInt32(aSetEncodings, 8, ENCODING_DESKTOP_SIZE);
            WriteBytes(theStream, aSetEncodings);
            return EStatusType.eSuccess;
        }

        /// <summary>
        /// A device's refusal for too many tries is a lockout; any other takes the given status.
        /// </summary>
        static EStatusType Refusal(string theReason, EStatusType theOtherStatus)
        {
            return theReason.IndexOf("too many", StringComparison.OrdinalIgnoreCase) >= 0 ? EStatusType.ePasswordAttemptTimeout : theOtherStatus;
        }

        /// <summary>
        /// VNC Authentication: DES of the challenge, keyed by the password's first 8 bytes with
        /// the bits of each byte reversed.
        /// </summary>
        static byte[] EncryptChallenge(byte[] theChallenge, string thePassword)
        {
            byte[] aKey = new byte[8];
            byte[] aPassword = Encoding.ASCII.GetBytes(thePassword);
            for (int i = 0; i < 8 && i < aPassword.Length; i++)
            {
                byte b = aPassword[i], r = 0;
                for (int bit = 0; bit < 8; bit++) { if ((b & (1 << bit)) != 0) { r |= (byte)(0x80 >> bit); } }
                aKey[i] = r;
            }
            using (DES aDES = new DESCryptoServiceProvider())
            {
                aDES.Mode = CipherMode.ECB;
                aDES.Padding = PaddingMode.None;
                using (ICryptoTransform anEncryptor = aDES.CreateEncryptor(aKey, null))
                {
                    return anEncryptor.TransformFinalBlock(theChallenge, 0, theChallenge.Length);
                }
            }
        }
        #endregion

        #region Updates
        void ReadUpdates(Socket theSocket, Stream theStream, int theGeneration)
        {
            int aQuietPolls = 0;
            while (IsCurrent(theGeneration))
            {
                if (!theSocket.Poll(IDLE_POLL_MS * 1000, SelectMode.SelectRead))
                {
                    if (++aQuietPolls > IDLE_POLLS_ALLOWED) { return; }
                    SendUpdateRequest(false, 0, 0, 1, 1);
                    continue;
                }
                aQuietPolls = 0;
                byte[] aType = new byte[1];
                if (theStream.Read(aType, 0, 1) != 1) { return; }
                switch (aType[0])
                {
                    case 0:
                        ReadBytes(theStream, 1);
                        int aCount = ReadUInt16(theStream);
                        for (int i = 0; i < aCount; i++) { ReadRectangle(theStream); }
                        SendUpdateRequest(true, 0, 0, mWidth, mHeight);
                        break;
                    case 1:
                        ReadBytes(theStream, 3);
                        ReadBytes(theStream, ReadUInt16(theStream) * 6);
                        break;
                    case 2:
                        break;
                    case 3:
                        ReadBytes(theStream, 3);
                        ReadBytes(theStream, (int)ReadUInt32(theStream));
                        break;
                    default:
                        return;
                }
            }
        }

        unsafe void ReadRectangle(Stream theStream)
        {
            int x = ReadUInt16(theStream), y = ReadUInt16(theStream);
            int w = ReadUInt16(theStream), h = ReadUInt16(theStream);
            int anEncoding = (int)ReadUInt32(theStream);
            if (anEncoding == ENCODING_DESKTOP_SIZE)
            {
                mWidth = w;
                mHeight = h;
                PostResize();
                return;
            }
            if (anEncoding != ENCODING_RAW) { throw new IOException("unexpected encoding " + anEncoding); }
            byte[] aPixels = ReadBytes(theStream, w * h * 4);
            if (w == 0 || h == 0) { return; }
            CoreMessage aMessage = NewMessage(EMessageType.eFrameBufferUpdated);
            aMessage.mX = x; aMessage.mY = y; aMessage.mWidth = w; aMessage.mHeight = h;
            aMessage.mPixelLength = w * h * 3;
            aMessage.mPixels = (byte*)Marshal.AllocHGlobal(aMessage.mPixelLength);
            for (int i = 0, o = 0; i < aPixels.Length; i += 4)
            {
                aMessage.mPixels[o++] = aPixels[i + 2];   //red
                aMessage.mPixels[o++] = aPixels[i + 1];   //green
                aMessage.mPixels[o++] = aPixels[i];       //blue
            }
            mCore.Post(aMessage);
        }

        void PostResize()
        {
            CoreMessage aMessage = NewMessage(EMessageType.eFrameBufferResized);
            aMessage.mWidth = mWidth;
            aMessage.mHeight = mHeight;
            mCore.Post(aMessage);
        }

        void SendUpdateRequest(bool theIncremental, int x, int y, int w, int h)
        {
            byte[] aRequest = new byte[10];
            aRequest[0] = 3;
            aRequest[1] = (byte)(theIncremental ? 1 : 0);
            PutUInt16(aRequest, 2, x); PutUInt16(aRequest, 4, y);
            PutUInt16(aRequest, 6, w); PutUInt16(aRequest, 8, h);
            Send(aRequest);
        }
        #endregion

        #region Input
        public void SendPointerEvent(int theButtonMask, int x, int y)
        {
            byte[] anEvent = new byte[6];
            anEvent[0] = 5;
            anEvent[1] = (byte)theButtonMask;
            PutUInt16(anEvent, 2, Math.Max(0, x));
            PutUInt16(anEvent, 4, Math.Max(0, y));
            Send(anEvent);
        }

        public void SendKeyEvent(int theKeySym, bool theIsDown)
        {
            byte[] anEvent = new byte[8];
            anEvent[0] = 4;
            anEvent[1] = (byte)(theIsDown ? 1 : 0);
            PutInt32(anEvent, 4, theKeySym);
            Send(anEvent);
        }

        /// <summary>
        /// Writes to the live link; with none, or one that fails, the bytes are dropped.
        /// </summary>
        void Send(byte[] theBytes)
        {
            lock (mLock)
            {
                try
                {
                    if (mStream != null) { mStream.Write(theBytes, 0, theBytes.Length); }
                }
                catch (Exception)
                {
                }
            }
        }
        #endregion

        #region Wire helpers
        static byte[] ReadBytes(Stream theStream, int theCount)
        {
            byte[] aBuffer = new byte[theCount];
            int aRead = 0;
            while (aRead < theCount)
            {
                int n = theStream.Read(aBuffer, aRead, theCount - aRead);
                if (n <= 0) { throw new EndOfStreamException(); }
                aRead += n;
            }
            return aBuffer;
        }

        static void WriteBytes(Stream theStream, byte[] theBytes)
        {
            theStream.Write(theBytes, 0, theBytes.Length);
        }

        static int ReadUInt16(Stream theStream)
        {
            byte[] b = ReadBytes(theStream, 2);
            return (b[0] << 8) | b[1];
        }

        static uint ReadUInt32(Stream theStream)
        {
            byte[] b = ReadBytes(theStream, 4);
            return ((uint)b[0] << 24) | ((uint)b[1] << 16) | ((uint)b[2] << 8) | b[3];
        }

        static string ReadString(Stream theStream)
        {
            return Encoding.UTF8.GetString(ReadBytes(theStream, (int)ReadUInt32(theStream)));
        }

        static void PutUInt16(byte[] theBuffer, int theOffset, int theValue)
        {
            theBuffer[theOffset] = (byte)(theValue >> 8);
            theBuffer[theOffset + 1] = (byte)theValue;
        }

        static void PutInt32(byte[] theBuffer, int theOffset, int theValue)
        {
            theBuffer[theOffset] = (byte)(theValue >> 24);
            theBuffer[theOffset + 1] = (byte)(theValue >> 16);
            theBuffer[theOffset + 2] = (byte)(theValue >> 8);
            theBuffer[theOffset + 3] = (byte)theValue;
        }
        #endregion
    }//end class RfbClient

}//end namespace dorrezo

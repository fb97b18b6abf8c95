// Replacement of the native DORREZO core (stand-in, written in C#): the DNS-SD browse (RFC 6763)
// over multicast DNS (RFC 6762). It asks for the service type's PTR records, follows them to
// SRV and A records, and reports each instance once its address and port are known.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace dorrezo
{
    public class ServiceBrowser
    {
        const int MDNS_PORT = 5353;
        const ushort TYPE_A = 1, TYPE_PTR = 12, TYPE_SRV = 33;
        const int QUERY_INTERVAL_MS = 2000;
        const int SILENCE_LIMIT_MS = 7000;   //an instance unheard this long is gone
        static readonly IPAddress MDNS_GROUP = IPAddress.Parse("224.0.0.251");

        class Instance
        {
            public string mTarget;
            public int mPort;
            public string mAddress;
            public DateTime mLastSeen;
            public bool mReported;
        }

        readonly Core mCore;
        readonly string mServiceType;
        readonly Dictionary<string, Instance> mInstances = new Dictionary<string, Instance>(StringComparer.OrdinalIgnoreCase);
        readonly Dictionary<string, string> mAddresses = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        UdpClient mSocket;
        Timer mQueryTimer;

        public ServiceBrowser(Core theCore, string theServiceType)
        {
            mCore = theCore;
            mServiceType = theServiceType.TrimEnd('.');
        }

        public static string ServiceTypeName(EServiceType theType)
        {
            return "_rfb._tcp.local";
        }

        #region Start and stop
        public void Start()
        {
            lock (mInstances)
            {
                if (mSocket == null)
                {
                    // With no network or no multicast route nothing starts and nothing is
                    // reported; a later start tries again.
                    UdpClient aSocket = new UdpClient();
                    try
                    {
                        aSocket.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                        aSocket.Client.Bind(new IPEndPoint(IPAddress.Any, MDNS_PORT));
                        aSocket.JoinMulticastGroup(MDNS_GROUP);
                        aSocket.MulticastLoopback = true;
                    }
                    catch (SocketException)
                    {
                        aSocket.Close();
                        return;
                    }
                    mSocket = aSocket;
                    Thread aReader = new Thread(() => Receive(aSocket));
                    aReader.IsBackground = true;
                    aReader.Start();
                    mQueryTimer = new Timer(Tick, null, 0, QUERY_INTERVAL_MS);
                }
            }
            PostActivation(true);
        }

        /// <summary>
        /// Stops browsing and forgets what was found, so a later start reports it all again.
        /// </summary>
        public void Stop()
        {
            lock (mInstances)
            {
                if (mQueryTimer != null) { mQueryTimer.Dispose(); }
                if (mSocket != null) { mSocket.Close(); }
                mQueryTimer = null;
                mSocket = null;
                mInstances.Clear();
                mAddresses.Clear();
            }
            PostActivation(false);
        }

        void PostActivation(bool theActive)
        {
            CoreMessage aMessage = new CoreMessage(EMessageType.eDiscoveryStatusChanged, 0);
            aMessage.mDiscoveryActive = theActive;
            mCore.Post(aMessage);
        }
        #endregion

        #region Queries
        /// <summary>
        /// Asks for the service type, for what an instance still lacks, and drops the silent ones.
        /// </summary>
        void Tick(object theState)
        {
            List<KeyValuePair<string, ushort>> aQuestions = new List<KeyValuePair<string, ushort>>();
            aQuestions.Add(new KeyValuePair<string, ushort>(mServiceType, TYPE_PTR));
            lock (mInstances)
            {
                foreach (KeyValuePair<string, Instance> anEntry in new List<KeyValuePair<string, Instance>>(mInstances))
                {
                    Instance anInstance = anEntry.Value;
                    if ((DateTime.UtcNow - anInstance.mLastSeen).TotalMilliseconds > SILENCE_LIMIT_MS)
                    {
                        Remove(anEntry.Key);
                    }
                    else if (anInstance.mTarget == null)
                    {
                        aQuestions.Add(new KeyValuePair<string, ushort>(anEntry.Key, TYPE_SRV));
                    }
                    else if (anInstance.mAddress == null)
                    {
                        aQuestions.Add(new KeyValuePair<string, ushort>(anInstance.mTarget, TYPE_A));
                    }
                }
            }
            Send(aQuestions);
        }

        void Send(List<KeyValuePair<string, ushort>> theQuestions)
        {
            MemoryStream aPacket = new MemoryStream();
            byte[] aHeader = new byte[12];
            aHeader[5] = (byte)theQuestions.Count;
            aPacket.Write(aHeader, 0, 12);
            foreach (KeyValuePair<string, ushort> aQuestion in theQuestions)
            {
                foreach (string aLabel in aQuestion.Key.Split('.'))
                {
                    byte[] aBytes = Encoding.UTF8.GetBytes(aLabel);
                    aPacket.WriteByte((byte)aBytes.Length);
                    aPacket.Write(aBytes, 0, aBytes.Length);
                }
                aPacket.WriteByte(0);
                aPacket.Write(new byte[] { 0, (byte)aQuestion.Value, 0, 1 }, 0, 4);
            }
            try
            {
                UdpClient aSocket = mSocket;
                if (aSocket != null) { aSocket.Send(aPacket.ToArray(), (int)aPacket.Length, new IPEndPoint(MDNS_GROUP, MDNS_PORT)); }
            }
            catch (Exception)
            {
            }
        }
        #endregion

        #region Answers
        void Receive(UdpClient theSocket)
        {
            while (true)
            {
                byte[] aPacket;
                try
                {
                    IPEndPoint aSender = null;
                    aPacket = theSocket.Receive(ref aSender);
                }
                catch (Exception)
                {
                    return;
                }
                try
                {
                    lock (mInstances)
                    {
                        if (theSocket == mSocket) { Read(aPacket); }
                    }
                }
                catch (Exception)
                {
                    //a packet that can't be read is passed over
                }
            }
        }

        /// <summary>
        /// Reads the answer, authority and additional records of a response; A records first, so
        /// an SRV in the same packet finds its address.
        /// </summary>
        void Read(byte[] thePacket)
        {
            if ((thePacket[2] & 0x80) == 0) { return; }   //a query, not a response
            int anOffset = 12;
            for (int i = ReadUInt16(thePacket, 4); i > 0; i--)
            {
                ReadName(thePacket, ref anOffset);
                anOffset += 4;
            }
            int aRecordCount = ReadUInt16(thePacket, 6) + ReadUInt16(thePacket, 8) + ReadUInt16(thePacket, 10);
            List<object[]> aRecords = new List<object[]>();
            for (int i = 0; i < aRecordCount; i++)
            {
                string aName = ReadName(thePacket, ref anOffset);
                int aType = ReadUInt16(thePacket, anOffset);
                uint aTTL = (uint)((ReadUInt16(thePacket, anOffset + 4) << 16) | ReadUInt16(thePacket, anOffset + 6));
                int aLength = ReadUInt16(thePacket, anOffset + 8);
                int aData = anOffset + 10;
                anOffset = aData + aLength;
                aRecords.Add(new object[] { aName, aType, aTTL, aData });
            }
            aRecords.Sort((a, b) => ((int)a[1] == TYPE_A ? 0 : 1).CompareTo((int)b[1] == TYPE_A ? 0 : 1));
            foreach (object[] aRecord in aRecords)
            {
                string aName = (string)aRecord[0];
                uint aTTL = (uint)aRecord[2];
                int aData = (int)aRecord[3];
                switch ((int)aRecord[1])
                {
                    case TYPE_A:
                        mAddresses[aName] = new IPAddress(new byte[] { thePacket[aData], thePacket[aData + 1], thePacket[aData + 2], thePacket[aData + 3] }).ToString();
                        foreach (Instance anInstance in mInstances.Values)
                        {
                            if (string.Equals(anInstance.mTarget, aName, StringComparison.OrdinalIgnoreCase)) { anInstance.mAddress = mAddresses[aName]; }
                        }
                        break;
                    case TYPE_PTR:
                        if (!string.Equals(aName, mServiceType, StringComparison.OrdinalIgnoreCase)) { break; }
                        int aPointer = aData;
                        string anInstanceName = ReadName(thePacket, ref aPointer);
                        if (aTTL == 0) { Remove(anInstanceName); }
                        else { Find(anInstanceName).mLastSeen = DateTime.UtcNow; }
                        break;
                    case TYPE_SRV:
                        if (!aName.EndsWith("." + mServiceType, StringComparison.OrdinalIgnoreCase)) { break; }
                        if (aTTL == 0) { Remove(aName); break; }
                        Instance aServer = Find(aName);
                        aServer.mLastSeen = DateTime.UtcNow;
                        aServer.mPort = ReadUInt16(thePacket, aData + 4);
                        int aTargetOffset = aData + 6;
                        aServer.mTarget = ReadName(thePacket, ref aTargetOffset);
                        string anAddress;
                        if (mAddresses.TryGetValue(aServer.mTarget, out anAddress)) { aServer.mAddress = anAddress; }
                        break;
                }
            }
            foreach (KeyValuePair<string, Instance> anEntry in mInstances)
            {
                Instance anInstance = anEntry.Value;
                if (!anInstance.mReported && anInstance.mAddress != null && anInstance.mPort != 0)
                {
                    anInstance.mReported = true;
                    CoreMessage aMessage = new CoreMessage(EMessageType.eServiceAdded, 0);
                    aMessage.mHostName = InstanceLabel(anEntry.Key);
                    aMessage.mIPAddress = anInstance.mAddress;
                    aMessage.mPort = anInstance.mPort.ToString();
                    mCore.Post(aMessage);
                }
            }
        }

        Instance Find(string theInstanceName)
        {
            Instance anInstance;
            if (!mInstances.TryGetValue(theInstanceName, out anInstance))
            {
                anInstance = new Instance();
                mInstances[theInstanceName] = anInstance;
            }
            return anInstance;
        }

        void Remove(string theInstanceName)
        {
            Instance anInstance;
            if (mInstances.TryGetValue(theInstanceName, out anInstance))
            {
                mInstances.Remove(theInstanceName);
                if (anInstance.mReported)
                {
                    CoreMessage aMessage = new CoreMessage(EMessageType.eServiceRemoved, 0);
                    aMessage.mHostName = InstanceLabel(theInstanceName);
                    mCore.Post(aMessage);
                }
            }
        }

        /// <summary>
        /// The instance's own label: its full name less the service type.
        /// </summary>
        string InstanceLabel(string theInstanceName)
        {
            return theInstanceName.Substring(0, theInstanceName.Length - mServiceType.Length - 1);
        }
        #endregion

        #region Wire helpers
        static int ReadUInt16(byte[] thePacket, int theOffset)
        {
            return (thePacket[theOffset] << 8) | thePacket[theOffset + 1];
        }

        /// <summary>
        /// A name at theOffset, following compression pointers; theOffset ends past it.
        /// </summary>
        static string ReadName(byte[] thePacket, ref int theOffset)
        {
            StringBuilder aName = new StringBuilder();
            int aPosition = theOffset;
            bool aJumped = false;
            for (int aHops = 0; aHops < 64; aHops++)
            {
                int aLength = thePacket[aPosition];
                if (aLength == 0)
                {
                    if (!aJumped) { theOffset = aPosition + 1; }
                    return aName.ToString();
                }
                if ((aLength & 0xC0) == 0xC0)
                {
                    if (!aJumped) { theOffset = aPosition + 2; }
                    aJumped = true;
                    aPosition = ((aLength & 0x3F) << 8) | thePacket[aPosition + 1];
                    continue;
                }
                if (aName.Length > 0) { aName.Append('.'); }
                aName.Append(Encoding.UTF8.GetString(thePacket, aPosition + 1, aLength));
                aPosition += aLength + 1;
            }
            throw new InvalidDataException("name loops");
        }
        #endregion
    }//end class ServiceBrowser

}//end namespace dorrezo

/*
 * Runs the core's device discovery against local advertiser processes and checks the events it
 * raises. A found device is reported with its name, address and port, and is reported again after
 * a stop and restart. A device is removed both when its advertiser exits with a goodbye and when
 * it is killed silently. A start made while the loopback multicast route is missing is followed by
 * a working later start. Each test takes events in order from a CoreEvents queue, so which events
 * Next passes over matters.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace RenbeNia.Tests
{
    public class DiscoveryTests
    {
        /// <summary>
        /// Name and port are joined into one space-separated argument string, so a name with spaces
        /// would split into extra arguments; the caller owns the returned Child and must dispose it
        /// to stop the advertiser.
        /// </summary>
        static Child Advertise(string theName, int thePort)
        {
            return new Child("/usr/bin/python3", Path.Combine(Child.RepoRoot, "stubs/device/advertise.py") + " " + theName + " " + thePort);
        }

        [Fact]
        public void AdvertisedDeviceIsFoundAndFoundAgainAfterARefresh()
        {
            using (Child anAdvertiser = Advertise("bench-one", 5921))
            using (CoreEvents aCore = new CoreEvents())
            {
                aCore.mCore.DiscoverLabQuestDevices();
                Assert.Equal(EnumDiscoveryStatus.DISCOVERY_ACTIVE, aCore.Next<DiscoveryArgs>().StateOfDiscoveryActivation);
                ServiceAddArgs aFound = aCore.Next<ServiceAddArgs>();
                Assert.Equal("bench-one", aFound.Hostname);
                Assert.Equal("127.0.0.1", aFound.IPAddress);
                Assert.Equal("5921", aFound.Port);

                // DiscoveryRefresh: a stop, then a start once DISCOVERY_NOT_ACTIVE is reported.
                aCore.mCore.DisableLabQuestDevicesDiscovery();
                // The restart on the next line waits for this report; the device then has to be
                // reported again, so a refresh may not suppress devices already seen.
                Assert.Equal(EnumDiscoveryStatus.DISCOVERY_NOT_ACTIVE, aCore.Next<DiscoveryArgs>().StateOfDiscoveryActivation);
                aCore.mCore.DiscoverLabQuestDevices();
                Assert.Equal("bench-one", aCore.Next<ServiceAddArgs>().Hostname);
            }
        }

        [Fact]
        public void DeviceThatSaysGoodbyeOrFallsSilentIsRemoved()
        {
            using (Child aLeaving = Advertise("bench-leaving", 5922))
            using (Child aSilent = Advertise("bench-silent", 5923))
            using (CoreEvents aCore = new CoreEvents())
            {
                aCore.mCore.DiscoverLabQuestDevices();
                string aFirst = aCore.Next<ServiceAddArgs>().Hostname;
                // The two advertisers may be found in either order, so the second add must name
                // whichever the first did not.
                Assert.Equal(aFirst == "bench-leaving" ? "bench-silent" : "bench-leaving", aCore.Next<ServiceAddArgs>().Hostname);

                // Heard within the last 2 s, it could be dropped for silence 5 s after this at the soonest.
                Stopwatch aClock = Stopwatch.StartNew();
                aLeaving.Terminate();
                // Add events are skipped so the first removal-type event is taken; the 4000 ms
                // bound sits under the soonest silence drop, so only the goodbye sent on SIGTERM
                // can explain a removal this fast.
                Assert.Equal("bench-leaving", aCore.Next<ServiceArgs>(a => !(a is ServiceAddArgs)).Hostname);
                Assert.InRange(aClock.ElapsedMilliseconds, 0, 4000);

                // Kill ends it without a goodbye, so this removal can only come from the silence
                // timeout, and Next's 15 s limit bounds that wait.
                aSilent.Kill();
                Assert.Equal("bench-silent", aCore.Next<ServiceArgs>(a => !(a is ServiceAddArgs)).Hostname);
            }
        }

        [Fact]
        public void DiscoveryStartedWithNoMulticastRouteStartsOnALaterTry()
        {
            using (Child anAdvertiser = Advertise("bench-late", 5924))
            using (CoreEvents aCore = new CoreEvents())
            {
                // With the loopback multicast route deleted, the first start cannot succeed; the
                // finally block restores the route even if that start throws.
                Child.Run("ip", "route del 224.0.0.0/4 dev lo");
                try
                {
                    aCore.mCore.DiscoverLabQuestDevices();
                }
                finally
                {
                    Child.Run("ip", "route add 224.0.0.0/4 dev lo");
                }
                aCore.mCore.DiscoverLabQuestDevices();
                // Assert.IsType on the next discovery or add event, rather than Next<T>, makes an
                // out-of-order event fail instead of being skipped, so the first such event after
                // both starts must be an ACTIVE report and the next one the add.
                Func<EventArgs, bool> aDiscoveryEvent = a => a is DiscoveryArgs || a is ServiceAddArgs;
                Assert.Equal(EnumDiscoveryStatus.DISCOVERY_ACTIVE, Assert.IsType<DiscoveryArgs>(aCore.Next(aDiscoveryEvent)).StateOfDiscoveryActivation);
                Assert.Equal("bench-late", Assert.IsType<ServiceAddArgs>(aCore.Next(aDiscoveryEvent)).Hostname);
            }
        }
    }//end class DiscoveryTests

}//end namespace RenbeNia.Tests

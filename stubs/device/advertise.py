#!/usr/bin/python3
"""Stand-in for the device's own advertisement (not rebuilt): announces a VNC service with
python3-zeroconf over multicast DNS on 127.0.0.1 only, until SIGTERM or SIGINT, then says goodbye.
Usage: advertise.py NAME PORT"""
import signal, socket, sys, threading
from zeroconf import IPVersion, ServiceInfo, Zeroconf

SERVICE_TYPE = "_rfb._tcp.local."

name, port = sys.argv[1], int(sys.argv[2])
info = ServiceInfo(SERVICE_TYPE, f"{name}.{SERVICE_TYPE}", port=port,
                   addresses=[socket.inet_aton("127.0.0.1")], server=f"{name}.local.")
zc = Zeroconf(interfaces=["127.0.0.1"], ip_version=IPVersion.V4Only)
stop = threading.Event()
signal.signal(signal.SIGTERM, lambda *a: stop.set())  # before registering, so an early stop
signal.signal(signal.SIGINT, lambda *a: stop.set())   # still says goodbye
zc.register_service(info)
print("registered", flush=True)
stop.wait()
zc.unregister_service(info)
zc.close()

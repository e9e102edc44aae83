# IP kamera stand-in'i: turnikenin giriş/çıkış kamerası yerine GStreamer RTSP sunucusu.
# resim.svg'yi H.264 olarak rtsp://KULLANICI:SIFRE@127.0.0.1:8554/h264 adresinde yayınlar; kullanıcı adı ve
# şifre (Basic) sorulur, yanlışsa yayın açılmaz. Kullanım: /usr/bin/python3 kamera.py [port] [kullanici] [sifre]
import os, sys
import gi
gi.require_version("Gst", "1.0")
gi.require_version("GstRtspServer", "1.0")
from gi.repository import Gst, GstRtspServer, GLib

Port, Kullanici, Sifre = (sys.argv[1:] + ["8554", "admin", "kamera123"][len(sys.argv) - 1:])[:3]
Gst.init(None)
Resim = os.path.join(os.path.dirname(os.path.abspath(__file__)), "resim.svg")
Sunucu = GstRtspServer.RTSPServer(address="127.0.0.1", service=Port)
Yayin = GstRtspServer.RTSPMediaFactory(shared=True)
Yayin.set_launch(f'( filesrc location="{Resim}" ! rsvgdec ! videoconvert ! imagefreeze ! video/x-raw,framerate=10/1 '
                 '! videoconvert ! video/x-raw,format=I420 ! x264enc tune=zerolatency key-int-max=10 ! rtph264pay name=pay0 pt=96 )')
Yetki = GstRtspServer.RTSPAuth()
Jeton = GstRtspServer.RTSPToken()
Jeton.set_string("media.factory.role", "kamera")
Yetki.add_basic(GstRtspServer.RTSPAuth.make_basic(Kullanici, Sifre), Jeton)
Sunucu.set_auth(Yetki)
Yayin.add_role_from_structure(Gst.Structure.from_string(
    "kamera, media.factory.access=(boolean)true, media.factory.construct=(boolean)true")[0])
Sunucu.get_mount_points().add_factory("/h264", Yayin)
if Sunucu.attach(None) == 0:
    sys.exit("RTSP sunucusu 127.0.0.1:" + Port + " adresine bağlanamadı")
print("kamera: rtsp://" + Kullanici + ":***@127.0.0.1:" + Port + "/h264", flush=True)
GLib.MainLoop().run()

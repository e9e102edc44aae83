# Build step for the served libOpenCvSharpExtern.so: it exports the FFmpeg, libjpeg, libpng, libtiff, OpenSSL…
# linked into it. Mono loads native libraries RTLD_GLOBAL, so those exports then take the place of the system's
# in libgdiplus (System.Drawing's JPEG save fails: "library is 70, caller expects 62") and the system's take
# theirs in it. Every export OpenCvSharp.dll does not call is made hidden: the library binds them to itself and
# no other library sees them.   python3 gizle.py <libOpenCvSharpExtern.so> <OpenCvSharp.dll> <out.so>
import struct, sys
So = bytearray(open(sys.argv[1], "rb").read())
Adlar = set()
for Metin in open(sys.argv[2], "rb").read().split(b"\0"):
    Adlar.update(Metin[i:] for i in range(len(Metin)) if len(Metin) < 200)
Shoff, = struct.unpack_from("<Q", So, 0x28)
Shentsize, Shnum = struct.unpack_from("<HH", So, 0x3A)
Bolumler = [struct.unpack_from("<IIQQQQIIQQ", So, Shoff + i * Shentsize) for i in range(Shnum)]
for Tur, Off, Boy, Bag, Ent in ((b[1], b[4], b[5], b[6], b[9]) for b in Bolumler):
    if Tur != 11:  # SHT_DYNSYM
        continue
    StrOff = Bolumler[Bag][4]
    for s in range(Off + Ent, Off + Boy, Ent):
        Ad, Bilgi, Diger, Bolum = struct.unpack_from("<IBBH", So, s)
        Isim = bytes(So[StrOff + Ad:So.index(b"\0", StrOff + Ad)])
        if Bolum != 0 and Isim not in Adlar:
            So[s + 5] = (Diger & ~3) | 2  # STV_HIDDEN
open(sys.argv[3], "wb").write(So)

#!/usr/bin/env python3
# Stand-in for the robot controller board, played on a pty: the Atmel SAM-BA
# boot loader while its flash is blank, the Bribemex firmware API once programmed.
# device.py LINK [--serial S] [--version V] [--flash FILE]; one line per effect.
import argparse, ctypes, datetime, os, re, select, signal, sys, time, tty

SRAM, SRAM_SIZE = 0x20000000, 0x10000
CIDR, CHIP_ID = 0x400E0740, 0x28AC0CE0
MEM_SIZE, BUF_SIZE = 0x40000, 0x1000
BOOT_VERSION = b"v1.1 Dec 15 2010 19:25:04\n\r"


def say(line):
    print(line, flush=True)


class Board:
    def __init__(self, fd, a):
        self.fd, self.a, self.flash, self.last = fd, a, bytearray(), 0
        if a.flash and os.path.exists(a.flash):
            with open(a.flash, "rb") as f:
                self.flash = bytearray(f.read())
        self.gpnvm = {1} if self.flash else set()
        self.sram, self.s_end = bytearray(SRAM_SIZE), {}
        self.set_mode(bool(self.flash))

    def reset(self):  # forget unfinished input
        self.cmd, self.args, self.need, self.line = "", [0], 0, bytearray()

    def set_mode(self, firmware):
        self.firmware = firmware
        self.reset()
        say("mode firmware" if firmware else "mode boot-loader")

    def send(self, data):  # gives up after 2 s when nobody reads
        end = time.time() + 2
        while data and time.time() < end:
            try:
                data = data[os.write(self.fd, data):]
            except BlockingIOError:
                time.sleep(0.005)
            except OSError:
                return

    def save(self):
        if self.a.flash:
            with open(self.a.flash, "wb") as f:
                f.write(self.flash)

    def rd(self, a, n):  # SRAM and the chip id register; elsewhere 0
        out = bytearray(n)
        for base, mem in ((SRAM, self.sram), (CIDR, CHIP_ID.to_bytes(4, "little"))):
            lo, hi = max(a, base), min(a + n, base + len(mem))
            if lo < hi:
                out[lo - a:hi - a] = mem[lo - base:hi - base]
        return bytes(out)

    def wr(self, a, data):
        lo, hi = max(a, SRAM), min(a + len(data), SRAM + SRAM_SIZE)
        if lo < hi:
            self.sram[lo - SRAM:hi - SRAM] = data[lo - a:hi - a]

    def rw(self, a):
        return int.from_bytes(self.rd(a, 4), "little")

    def ww(self, a, v):
        self.wr(a, (v & 0xFFFFFFFF).to_bytes(4, "little"))

    def feed(self, data):
        i, self.last = 0, time.time()
        while i < len(data):
            c = data[i]
            if self.firmware:
                i += 1
                if c == 13:
                    self.fw_line(self.line.decode("latin-1"))
                    self.line = bytearray()
                elif c != 10:
                    self.line.append(c)
            elif self.need:  # raw bytes of an S command
                n = min(self.need, len(data) - i)
                self.wr(self.saddr, data[i:i + n])
                self.saddr, self.need, i = self.saddr + n, self.need - n, i + n
            else:  # as the SAM-BA monitor parses: letter, hex digits, ',', '#'
                i += 1
                c = chr(c)
                if c == "#":
                    self.boot_cmd(self.cmd, self.args + [0])
                    self.cmd, self.args = "", [0]
                elif c == ",":
                    self.args.append(0)
                elif c in "0123456789abcdefABCDEF" and self.cmd:
                    self.args[-1] = (self.args[-1] << 4 | int(c, 16)) & 0xFFFFFFFF
                else:
                    self.cmd, self.args = c, [0]

    def boot_cmd(self, c, a):
        if c and c in "NTV":
            self.send({"N": b"\n\r", "T": b"\n\r>", "V": BOOT_VERSION}[c])
        elif c in ("w", "R"):
            self.send(self.rd(a[0], 4 if c == "w" else a[1]))
        elif c == "W":
            self.ww(a[0], a[1])
        elif c == "S":
            self.saddr, self.need = a[0], a[1]
            self.s_end[a[0]] = a[0] + a[1]
        elif c == "G":
            self.go(a[0])

    def go(self, addr):  # does the applet's work; mailbox at applet + 0x40
        mb, st = addr + 0x40, 0
        cmd, a1, a2, a3 = (self.rw(mb + k) for k in (0, 8, 12, 16))
        if cmd == 0xFE:  # reset and run, no acknowledgement
            if 1 in self.gpnvm and self.flash:
                self.set_mode(True)
            return
        if cmd == 0x00:
            end = self.s_end.get(addr)
            buf = (end + 0xFF) & ~0xFF if end else addr + 0x1000
            for k, v in enumerate((MEM_SIZE, buf, BUF_SIZE)):
                self.ww(mb + 8 + 4 * k, v)
        elif cmd == 2 and SRAM <= a1 <= SRAM + SRAM_SIZE - a2 and a3 + a2 <= MEM_SIZE:
            self.flash.extend(b"\xff" * (a3 - len(self.flash)))
            self.flash[a3:a3 + a2] = self.rd(a1, a2)
            self.save()
            self.ww(mb + 8, a2)  # bytes written, as the real applet answers
            say("flashed %d bytes at offset %d" % (a2, a3))
        elif cmd == 0x06:
            (self.gpnvm.add if a1 else self.gpnvm.discard)(a2)
            say("gpnvm bit %d %s" % (a2, "set" if a1 else "cleared"))
        else:
            st = 1
        self.ww(mb + 4, st)
        self.ww(mb, ~cmd)

    def fw_line(self, s):
        s = s.rsplit("#", 1)[-1].strip()  # text up to a '#' is a boot loader probe
        if not s:
            return
        r, effect, arg = "ERROR", None, s.partition(" ")[2].strip()
        if s == "VERSION?":
            r = self.a.version
        elif s == "SERIAL?":
            r = self.a.serial
        elif s == "REBOOT":
            self.send(b"OK\r\n")
            self.flash = bytearray()
            self.save()
            self.gpnvm.discard(1)
            say("reboot")
            return self.set_mode(False)
        elif s.startswith("TIME ") and re.fullmatch(r"[\d-]{10} [\d:]{8}", arg):
            try:
                datetime.datetime.strptime(arg, "%Y-%m-%d %H:%M:%S")
                r, effect = "OK", "time set " + arg
            except ValueError:
                pass
        elif s.startswith("BLUETOOTH ") and arg in ("1", "2"):
            r, effect = "OK", "bluetooth " + ("off", "on")[arg == "2"]
        self.send(r.encode() + b"\r\n")
        if effect:
            say(effect)


def main():
    p = argparse.ArgumentParser()
    for o, d in (("link", None), ("--serial", "ZR-0001"),
                 ("--version", "1.0.0"), ("--flash", None)):
        p.add_argument(o, default=d)
    a = p.parse_args()
    master, slave = os.openpty()
    tty.setraw(slave)
    name = os.ttyname(slave)
    os.close(slave)  # so master reads fail (EIO, POLLHUP) while the port is closed
    os.set_blocking(master, False)
    if os.path.islink(a.link):
        os.unlink(a.link)  # stale, from a killed run
    os.symlink(name, a.link)
    libc = ctypes.CDLL(None)
    ino = libc.inotify_init1(os.O_NONBLOCK)
    libc.inotify_add_watch(ino, name.encode(), 0x18)  # IN_CLOSE_WRITE, _NOWRITE
    for s in (signal.SIGTERM, signal.SIGHUP, signal.SIGINT):
        signal.signal(s, lambda *_: sys.exit(0))
    try:
        board, poll, live = Board(master, a), select.poll(), False
        poll.register(master, select.POLLIN)
        while True:
            ev, data = poll.poll()[0][1], b""
            try:  # closed (maybe reopened at once) since: old unfinished input is stale
                if os.read(ino, 4096) and time.time() - board.last > 0.1:
                    board.reset()
            except OSError:
                pass
            if ev & select.POLLIN:
                try:
                    data = os.read(master, 65536)
                except BlockingIOError:
                    continue
                except OSError:
                    pass  # EIO: the port is closed
            if data:
                live = True
                board.feed(data)
                continue
            if live:  # the port was closed: drop what was left unfinished
                live = False
                board.reset()
                tty.setraw(master)  # the next opener finds it raw again
            time.sleep(0.02)
    finally:
        if os.path.islink(a.link) and os.readlink(a.link) == name:
            os.unlink(a.link)


if __name__ == "__main__":
    main()

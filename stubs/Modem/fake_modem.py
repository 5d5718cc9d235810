#!/usr/bin/env python3
"""fake_modem.py: stand-in for a caller-ID voice modem on a serial port.

The machines have no modem, so this program sits on one end of a pseudo-terminal pair
(made by socat) and rua_server opens the other end as its modem port. It answers the AT
commands rua_server sends (ATZ, ATE0, AT+VCID=1, AT#CID=1, the AT keep-alive) with OK,
echoing them until ATE0 as a modem does; with --refuse-cid both CID commands get ERROR.
Lines read from standard input send a call's caller-ID lines as the modem would:

    call NUMBER [NAME...]   RING, DATE, TIME, NMBR, NAME, then a second RING
    private                 the same with NMBR = P and NAME = P
    ring                    a bare RING

    socat pty,raw,echo=0,link=/tmp/modem pty,raw,echo=0,link=/tmp/modem.dev &
    python3 stubs/Modem/fake_modem.py /tmp/modem.dev [--refuse-cid]
"""
import os, select, sys, time


def main():
    args = sys.argv[1:]
    refuse = "--refuse-cid" in args
    path = [a for a in args if not a.startswith("--")][0]
    fd = os.open(path, os.O_RDWR | os.O_NOCTTY)
    echo = True
    cmd = b""
    pending = b""
    inputs = [fd, sys.stdin.fileno()]

    def send(text):
        os.write(fd, text.encode("ascii"))

    def log(msg):
        print("fake modem: " + msg, file=sys.stderr, flush=True)

    log("on " + path + (" (refusing caller ID)" if refuse else ""))
    while True:
        ready, _, _ = select.select(inputs, [], [])
        if fd in ready:
            data = os.read(fd, 256)
            if not data:
                return
            for b in data:
                if b in (13, 10):
                    line = cmd.decode("ascii", "replace").strip()
                    cmd = b""
                    if not line:
                        continue
                    if echo:
                        send(line + "\r")
                    upper = line.upper()
                    if upper in ("ATZ", "AT&F"):
                        echo = True
                    elif upper == "ATE0":
                        echo = False
                    ok = upper in ("AT", "ATZ", "AT&F", "ATE0", "ATE1") or (
                        upper in ("AT+VCID=1", "AT#CID=1") and not refuse)
                    log(line + " -> " + ("OK" if ok else "ERROR"))
                    send("\r\nOK\r\n" if ok else "\r\nERROR\r\n")
                else:
                    cmd += bytes([b])
        if sys.stdin.fileno() in ready:
            data = os.read(sys.stdin.fileno(), 256)
            if not data:
                inputs.remove(sys.stdin.fileno())  # stdin closed: keep answering AT
            pending += data
        while b"\n" in pending:
            request, pending = pending.split(b"\n", 1)
            request = request.decode("ascii", "replace")
            words = request.split()
            if not words:
                continue
            now = time.localtime()
            if words[0] == "ring":
                send("\r\nRING\r\n")
            elif words[0] in ("call", "private") and (words[0] == "private" or len(words) > 1):
                number = "P" if words[0] == "private" else words[1]
                name = "P" if words[0] == "private" else " ".join(words[2:]) or "O"
                send("\r\nRING\r\n\r\nDATE = " + time.strftime("%m%d", now) + "\r\nTIME = " +
                     time.strftime("%H%M", now) + "\r\nNMBR = " + number + "\r\nNAME = " + name + "\r\n")
                time.sleep(0.5)
                send("\r\nRING\r\n")
            else:
                log("unknown request: " + request.strip())
                continue
            log("sent " + request.strip())


if __name__ == "__main__":
    main()

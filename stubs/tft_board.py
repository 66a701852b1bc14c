#!/usr/bin/env python3
"""tft_board.py: stand-in for the TFT display controller board (a device), for TFW without one.

Usage: tft_board.py PORT OUT
Opens a pseudo-terminal, links PORT (e.g. /dev/ttyUSB0) to its slave side, and answers the
update protocol from the frames it gets: 0x11 -> 0x81; 0x12 -> stores the payload at its
offset, 0x82; 0x13 -> 0x83, writes the received image to OUT in steps, each followed by a 0x14
offset notice with the count written so far, then 0x15; a frame whose ETX or checksum is wrong
-> 0xFF. Serves until it is stopped. Mono opens the port only with serial_lines.so preloaded.
"""
import os, pty, sys, time, tty

STEP = 4096


def frame(cmd, payload=b""):
    body = bytes([0x02, cmd, len(payload) + 5]) + payload + b"\x03"
    return body + bytes([sum(body) & 0xFF])


def main():
    port, out = sys.argv[1], sys.argv[2]
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.islink(port):
        os.unlink(port)
    os.symlink(os.ttyname(slave), port)
    print("TFT board stand-in on " + port, flush=True)
    image = bytearray()
    buf = b""
    while True:
        buf += os.read(master, 4096)
        while True:
            buf = buf[buf.find(b"\x02"):] if b"\x02" in buf else b""
            if len(buf) < 3 or len(buf) < buf[2]:
                break
            size = buf[2]
            data, buf = buf[:size], buf[max(size, 1):]
            if size < 5 or data[-2] != 0x03 or sum(data[:-1]) & 0xFF != data[-1]:
                os.write(master, frame(0xFF))
            elif data[1] == 0x11:
                image = bytearray()
                os.write(master, frame(0x81))
            elif data[1] == 0x12:
                offset = int.from_bytes(data[3:7], "big")
                payload = data[7:-2]
                if len(image) < offset + len(payload):
                    image.extend(bytes(offset + len(payload) - len(image)))
                image[offset:offset + len(payload)] = payload
                os.write(master, frame(0x82))
            elif data[1] == 0x13:
                os.write(master, frame(0x83))
                with open(out, "wb") as f:
                    for pos in range(0, len(image), STEP):
                        f.write(image[pos:pos + STEP])
                        f.flush()
                        time.sleep(0.2)
                        os.write(master, frame(0x14, min(pos + STEP, len(image)).to_bytes(4, "big")))
                os.write(master, frame(0x15))
                print("wrote %d bytes to %s" % (len(image), out), flush=True)


if __name__ == "__main__":
    main()

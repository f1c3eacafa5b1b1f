#!/usr/bin/env python3
"""Device stand-in: plays the device at the other end of the tool's serial port, for tests and
tries. It is not the device's firmware. It opens a pseudo-terminal, links its slave side at LINK
(such as /dev/ttyUSB0), answers the AT commands that MainForm sends, checks each S-record line
or BLE block as it arrives, and after an upgrade restarts with a version computed from the image
it received. It keeps a slave descriptor open itself, so that the tool can close and reopen the
port, and removes the link when it ends.

Usage: device.py LINK [--model TV100] [--ble-tag 0102] [--refuse N] [--delay S] [--silent-flash]
"""
import argparse
import os
import pty
import signal
import sys
import time
import tty


def crc8(data):
    """CRC-8, polynomial 0x07, initial value 0."""
    crc = 0
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = ((crc << 1) ^ 0x07) & 0xFF if crc & 0x80 else (crc << 1) & 0xFF
    return crc


def srec_ok(record):
    """True when record is an S-record whose checksum is right."""
    try:
        data = bytes.fromhex(record[2:])
    except ValueError:
        return False
    return record[:1] == 'S' and len(data) >= 2 and data[0] == len(data) - 1 and sum(data) & 0xFF == 0xFF


class Device:
    def __init__(self, model, ble_tag, refuse=None, delay=0, silent_flash=False):
        self.model = model
        self.ble_tag = ble_tag
        self.refuse = refuse              # line or block refused once, as a garbled one would be
        self.delay = delay                # seconds before each line or block is answered
        self.silent_flash = silent_flash  # no answer at all to the flash command
        self.echo = False
        self.mcu_version = model + '_V1'
        self.ble_version = 'BLE ' + ble_tag
        self.kind = None    # MCUBIN or BLEBIN, set by the announcement
        self.total = 0      # lines or blocks announced
        self.image = []     # lines or blocks received so far

    def answer(self, line):
        """Returns the lines that answer one command line."""
        out = [line] if self.echo else []
        command, _, value = line.partition('=')
        if line == 'AT+ESLP=0' or line == 'AT+MCUCMD=14' or line == 'AT+BLUENRG=1':
            out.append('OK')
        elif line == 'ATE1':
            self.echo = True
            out.append('OK')
        elif line == 'AT+MCUCMD=98':
            out += ['MUPD READY', 'OK']
        elif line == 'AT+MCUCMD=1':
            out += ['+MCUCMD=1:Mcuv ' + self.mcu_version, 'OK']
        elif line in ('AT+BLUENRG=16', 'AT+BLUENRG=17'):
            out += ['+BLUENRG:' + self.ble_version, 'OK']
        elif line == 'AT+CSUB':
            out += ['SubEdition:' + self.model + 'R01', 'OK']
        elif command in ('AT+MCUBIN', 'AT+BLEBIN'):
            out += self.transfer(command[3:], value.split(',', 2))
        else:
            out.append('ERROR')
        return out

    def transfer(self, kind, fields):
        """Answers AT+MCUBIN and AT+BLEBIN: 0,N announces, 1,i,DATA sends, 2 flashes."""
        if fields[0] == '0' and len(fields) == 2 and fields[1].isdigit():
            self.kind, self.total, self.image = kind, int(fields[1]), []
            return ['+%s:Ready OK' % kind]
        if fields[0] == '1' and len(fields) == 3 and kind == self.kind:
            index = fields[1]
            chunk = self.check(kind, fields[2])
            time.sleep(self.delay)
            if index == self.refuse:
                self.refuse, chunk = None, None
            if chunk is None or index != str(len(self.image) + 1) or len(self.image) == self.total:
                return ['+%s:Line%s Error' % (kind, index)]
            self.image.append(chunk)
            out = ['+%s:Line%s OK' % (kind, index)]
            if len(self.image) == self.total:
                out.append('+%s:Download OK' % kind)
            return out
        if fields == ['2'] and kind == self.kind and self.total and len(self.image) == self.total:
            return [] if self.silent_flash else self.flash(kind)
        return ['ERROR']

    def check(self, kind, data):
        """The S-record line, or the block's bytes without their CRC; None when either is bad."""
        if kind == 'MCUBIN':
            return data if srec_ok(data) else None
        try:
            block = bytes.fromhex(data)
        except ValueError:
            return None
        return block[:-1] if len(block) > 1 and crc8(block[:-1]) == block[-1] else None

    def flash(self, kind):
        """Reports progress, then restarts with the version of the image that arrived."""
        out = []
        done = 0
        for k, chunk in enumerate(self.image, 1):
            if kind == 'BLEBIN':
                done += len(chunk)
                out.append('+BLEBIN:Transmitted %d,%d' % (done, sum(len(c) for c in self.image)))
            out.append('+%s:Updated Line%d OK' % (kind, k))
        out.append('+%s:Update OK' % kind)
        if kind == 'MCUBIN':
            header = next((r for r in self.image if r.startswith('S0')), None)
            if header:
                self.mcu_version = bytes.fromhex(header[2:])[3:-1].decode('ascii', 'replace')
        else:
            image = b''.join(self.image)
            self.ble_version = 'BLE %s %d bytes CRC %02X' % (self.ble_tag, len(image), crc8(image))
        self.echo = False
        self.kind, self.total, self.image = None, 0, []
        return out


def main():
    parser = argparse.ArgumentParser(description='Device stand-in on a pseudo-terminal.')
    parser.add_argument('link', help='path to link the port at, such as /dev/ttyUSB0')
    parser.add_argument('--model', default='TV100')
    parser.add_argument('--ble-tag', default='0102')
    parser.add_argument('--refuse', help='line or block number to answer with Error once')
    parser.add_argument('--delay', type=float, default=0)
    parser.add_argument('--silent-flash', action='store_true')
    args = parser.parse_args()

    device = Device(args.model, args.ble_tag, args.refuse, args.delay, args.silent_flash)
    master, slave = pty.openpty()
    tty.setraw(slave)
    if os.path.islink(args.link):
        os.remove(args.link)
    os.symlink(os.ttyname(slave), args.link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print('device stand-in on', args.link, flush=True)
    try:
        pending = b''
        while True:
            pending += os.read(master, 4096)
            *lines, pending = pending.split(b'\n')
            for line in lines:
                line = line.strip().decode('ascii', 'replace')
                if line:
                    for reply in device.answer(line):
                        os.write(master, reply.encode('ascii') + b'\r\n')
    finally:
        if os.path.islink(args.link):
            os.remove(args.link)


if __name__ == '__main__':
    main()

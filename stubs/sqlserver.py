#!/usr/bin/env python3
"""Stand-in for SQL Server: SQL Server Browser on UDP 127.0.0.1:1434 and the part of TDS 7.4
that System.Data.SqlClient uses on TCP 127.0.0.1:1433 (no TLS, no login checks), running each
statement on one in-memory SQLite database."""
import datetime, io, socket, socketserver, sqlite3, struct, threading

db = sqlite3.connect(':memory:', check_same_thread=False, isolation_level=None)
lock = threading.Lock()
COLL = bytes.fromhex('0904d00034')


def bvar(s):
    return bytes([len(s)]) + s.encode('utf-16le')


def token(t, body):
    return struct.pack('<BH', t, len(body)) + body


def done(status=0, cmd=0, count=0):
    return struct.pack('<BHHQ', 0xFD, status, cmd, count)


def param(r):
    name = r.read(r.read(1)[0] * 2).decode('utf-16le')
    t = r.read(2)[1]  # status flags, type
    if t in (0x26, 0x68, 0x6D, 0x6F):  # int, bit, float, datetime: max length, length, value
        v = r.read(r.read(2)[1])
        if not v:
            return name, None
        if t == 0x6F:
            days, ticks = struct.unpack('<iI', v)
            return name, str(datetime.datetime(1900, 1, 1) + datetime.timedelta(days, ticks / 300))[:19]
        return name, struct.unpack('<d', v)[0] if t == 0x6D else int.from_bytes(v, 'little', signed=True)
    r.read(2 if t == 0xA5 else 7)  # varbinary's max length; varchar and nvarchar add a collation
    n = int.from_bytes(r.read(2), 'little')
    if n == 0xFFFF:
        return name, None
    return name, r.read(n) if t == 0xA5 else r.read(n).decode('utf-16le' if t == 0xE7 else 'cp1252')


def run(sql, params):
    with lock:
        try:
            c = db.execute(sql, params)
            rows = c.fetchall()
        except Exception as e:
            m = str(e)
            return token(0xAA, struct.pack('<iBBH', 50000, 1, 16, len(m)) + m.encode('utf-16le')
                         + bvar('') + bvar('') + struct.pack('<i', 1)) + done(2)
    if c.description is None:
        return done(0x10 if c.rowcount >= 0 else 0, 0, max(c.rowcount, 0))
    out, types = struct.pack('<BH', 0x81, len(c.description)), []
    for i, d in enumerate(c.description):
        v = next((row[i] for row in rows if row[i] is not None), '')
        types.append({int: 0x26, float: 0x6D, bytes: 0xA5}.get(type(v), 0xE7))
        info = b'\x08' if types[i] < 0xA5 else struct.pack('<H', 8000) + (COLL if types[i] == 0xE7 else b'')
        out += struct.pack('<IHB', 0, 1, types[i]) + info + bvar(d[0])
    for row in rows:
        out += b'\xd1'
        for t, v in zip(types, row):
            if t < 0xA5:
                out += b'\0' if v is None else b'\x08' + struct.pack('<q' if t == 0x26 else '<d', v)
            else:
                v = str(v).encode('utf-16le') if t == 0xE7 and v is not None else v
                out += b'\xff\xff' if v is None else struct.pack('<H', len(v)) + v
    return out + done(0x10, 0xC1, len(rows))


PRELOGIN = bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 15, 0, 7, 208, 0, 0, 2])
LOGIN = (token(0xE3, b'\x01' + bvar('master') + bvar('master')) + token(0xE3, b'\x07\x05' + COLL + b'\0')
         + token(0xAD, b'\x01\x74\0\0\x04' + bvar('stubs/sqlserver.py') + bytes([15, 0, 7, 208])) + done())


class TDS(socketserver.BaseRequestHandler):
    def handle(self):
        f = self.request.makefile('rb')
        while True:
            data, head = b'', b'\0\0'
            while not head[1] & 1:
                head = f.read(8)
                if len(head) < 8:
                    return
                data += f.read(struct.unpack('>H', head[2:4])[0] - 8)
            r = io.BytesIO(data)
            if head[0] in (1, 3):
                r.read(int.from_bytes(data[:4], 'little'))  # ALL_HEADERS
            if head[0] == 1:
                out = run(r.read().decode('utf-16le'), {})
            elif head[0] == 3:
                r.read(6)  # sp_executesql's id and option flags
                ps = []
                while r.tell() < len(data):
                    ps.append(param(r))
                out = run(ps[0][1], {k[1:]: v for k, v in ps[2:]})
            else:
                out = {0x12: PRELOGIN, 0x10: LOGIN}[head[0]]
            for i in range(0, len(out), 4088):
                part = out[i:i + 4088]
                self.request.sendall(struct.pack('>BBHI', 4, i + 4088 >= len(out), len(part) + 8, 256) + part)


def browser(u):
    while True:
        m, a = u.recvfrom(1024)
        if m[:1] != b'\x04':
            continue
        r = ('ServerName;%s;InstanceName;%s;IsClustered;No;Version;15.0.2000.5;tcp;1433;;'
             % (socket.gethostname(), m[1:].rstrip(b'\0').decode())).encode()
        u.sendto(b'\x05' + struct.pack('<H', len(r)) + r, a)


u = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
u.bind(('127.0.0.1', 1434))
threading.Thread(target=browser, args=(u,), daemon=True).start()
socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', 1433), TDS).serve_forever()

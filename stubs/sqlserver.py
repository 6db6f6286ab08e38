# Stand-in for SQL Server: speaks the TDS 7.4 that Mono's SqlClient uses on 127.0.0.1:1433
# and runs each sp_executesql statement unchanged on the SQLite file given as argument.
import os, socket, sqlite3, struct, sys, threading
db = sys.argv[1]
C = bytes.fromhex('0904d00034')  # collation SQL_Latin1_General_CP1_CI_AS
u = lambda s: s.encode('utf-16le')
# PRELOGIN response: VERSION 15.0, ENCRYPTION 2 (not supported)
PRELOGIN = bytes.fromhex('00000b00060100110001ff0f0000000000') + b'\2'
# ENVCHANGE collation, LOGINACK for TDS 7.4, DONE
LOGIN = (b'\xe3\x08\0\7\5' + C + b'\0' + b'\xad\x12\0\1\x74\0\0\4\4' + u('stub')
         + b'\x0f\0\0\0' + struct.pack('<BHHQ', 0xfd, 0, 0, 0))

def send(c, r):
    for j in range(0, len(r), 4088):
        d = r[j:j + 4088]
        c.sendall(struct.pack('>BBHHBB', 4, j + 4088 >= len(r), len(d) + 8, 0, j // 4088 + 1 & 255, 0) + d)

def nvarchar(v):  # a ROW's value: byte length and UTF-16 text, NULL as 0xffff
    if v is None:
        return b'\xff\xff'
    b = u(str(v))
    return struct.pack('<H', len(b)) + b

def rpc(q, m):
    i = struct.unpack('<I', m[:4])[0] + 6  # ALL_HEADERS, 0xffff, proc id, flags
    p = []
    while i < len(m):  # params: name, status, NVARCHAR type info, value
        n = 2 * m[i] + 1
        i += n + 9
        l, = struct.unpack('<H', m[i:i + 2])
        p.append((m[i - n - 8:i - 9].decode('utf-16le'), m[i + 2:i + 2 + l].decode('utf-16le')))
        i += l + 2
    cur = q.execute(p[0][1], {k[1:]: v for k, v in p[2:]})
    r = b'\x81' + struct.pack('<H', len(cur.description)) + b''.join(
        b'\0\0\0\0\1\0\xe7\x40\x1f' + C + bytes([len(d[0])]) + u(d[0]) for d in cur.description)
    rows = cur.fetchall()
    r += b''.join(b'\xd1' + b''.join(map(nvarchar, row)) for row in rows)
    return r + struct.pack('<BHHQ', 0xfd, 16, 0, len(rows))

def serve(c):
    f, q = c.makefile('rb'), sqlite3.connect(db)
    while True:
        m = b''
        while True:
            h = f.read(8)
            if len(h) < 8:
                return c.close()
            m += f.read(struct.unpack('>H', h[2:4])[0] - 8)
            if h[1] & 1:
                break
        send(c, PRELOGIN if h[0] == 18 else LOGIN if h[0] == 16 else rpc(q, m))

if not os.path.exists(db):
    sqlite3.connect(db).executescript(open(os.path.join(os.path.dirname(__file__), '../src/App_Data/schema.sql')).read())
s = socket.create_server(('127.0.0.1', 1433))
while True:
    threading.Thread(target=serve, args=(s.accept()[0],), daemon=True).start()

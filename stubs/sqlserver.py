#!/usr/bin/env python3
"""Stand-in for Microsoft SQL Server, which can't be had on these machines.

Speaks TDS 7.4 on 127.0.0.1 as Mono's System.Data.SqlClient does: PRELOGIN (no encryption),
LOGIN7 (one login and password), SQL batches and RPC sp_executesql. Each database is a SQLite
file in the data folder; `db.dbo.table` and `db..table` name a table of database db, a plain
name one of the connection's database. `create database`, `backup database ... to disk = ...`,
master..sysdatabases, getdate() and `select top n` work as SQL Server's do. `exec db.dbo.proc
args` runs the hospital's procedures, which this project does not hold: each call is recorded in
master..exec_log (db, proc, args as a JSON list), where a run reads it back.

    python3 stubs/sqlserver.py --port 14330 --data DIR --user sa --password PASSWORD
"""
import argparse, json, os, re, socketserver, sqlite3, struct

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
SYSTEM_DBS = ['master', 'tempdb', 'model', 'msdb']


class SqlError(Exception):
    def __init__(self, number, message, cls=16):
        Exception.__init__(self, message)
        self.number, self.message, self.cls = number, message, cls


def bvarchar(s):
    return bytes([len(s)]) + s.encode('utf-16-le')


def usvarchar(s):
    return struct.pack('<H', len(s)) + s.encode('utf-16-le')


def done(token, status=0, count=0):
    return struct.pack('<BHHQ', token, status, 0, count)


def error(e):
    body = struct.pack('<iBB', e.number, 1, e.cls) + usvarchar(e.message) + bvarchar('BACKBILL') + bvarchar('') + struct.pack('<i', 1)
    return struct.pack('<BH', 0xAA, len(body)) + body


def envchange(kind, new, old=''):
    body = bytes([kind]) + bvarchar(new) + bvarchar(old)
    return struct.pack('<BH', 0xE3, len(body)) + body


class Reader:
    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        self.pos += n
        return self.data[self.pos - n:self.pos]

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def text(self, chars):
        return self.take(chars * 2).decode('utf-16-le')

    def value(self):
        """One RPC parameter: TYPE_INFO followed by its value."""
        t = self.unpack('B')
        if t in (0x26, 0x68, 0x6D):                       # INTN, BITN, FLTN
            self.take(1)
            n = self.unpack('B')
            raw = self.take(n)
            if n == 0:
                return None
            return struct.unpack({4: '<f', 8: '<d'}[n], raw)[0] if t == 0x6D else int.from_bytes(raw, 'little', signed=True)
        if t in (0x30, 0x34, 0x38, 0x7F):                 # INT1, INT2, INT4, INT8
            return int.from_bytes(self.take({0x30: 1, 0x34: 2, 0x38: 4, 0x7F: 8}[t]), 'little', signed=t != 0x30)
        if t == 0x3E:                                     # FLT8
            return self.unpack('<d')
        if t in (0xE7, 0xEF, 0xA7, 0xAF):                 # NVARCHAR, NCHAR, VARCHAR, CHAR
            maxlen = self.unpack('<H')
            self.take(5)
            if maxlen == 0xFFFF:
                if self.unpack('<Q') == 0xFFFFFFFFFFFFFFFF:
                    return None
                raw = b''
                while True:
                    n = self.unpack('<I')
                    if n == 0:
                        break
                    raw += self.take(n)
            else:
                n = self.unpack('<H')
                if n == 0xFFFF:
                    return None
                raw = self.take(n)
            return raw.decode('utf-16-le' if t in (0xE7, 0xEF) else 'cp1252')
        if t == 0x63:                                     # NTEXT
            self.take(4 + 5)
            n = self.unpack('<i')
            return None if n < 0 else self.take(n).decode('utf-16-le')
        raise SqlError(8016, 'The stand-in does not take parameters of TDS type 0x%02X.' % t)


def column(values):
    """TYPE_INFO for a column and an encoder for its values, typed from the values."""
    kinds = set(type(v) for v in values if v is not None)
    if kinds and kinds <= {int}:
        n = 4 if all(-2 ** 31 <= v < 2 ** 31 for v in values if v is not None) else 8
        return bytes([0x26, n]), lambda v: b'\0' if v is None else bytes([n]) + v.to_bytes(n, 'little', signed=True)
    if kinds and kinds <= {int, float}:
        return bytes([0x6D, 8]), lambda v: b'\0' if v is None else b'\x08' + struct.pack('<d', v)
    return b'\xE7' + struct.pack('<H', 8000) + COLLATION, lambda v: b'\xFF\xFF' if v is None else nvarchar(str(v))


def nvarchar(s):
    raw = s.encode('utf-16-le')
    return struct.pack('<H', len(raw)) + raw


def split_list(text, sep):
    """Splits at sep outside quotes."""
    parts, cur, quote = [], '', False
    for ch in text:
        if ch == "'":
            quote = not quote
        if ch == sep and not quote:
            parts.append(cur)
            cur = ''
        else:
            cur += ch
    return [p.strip() for p in parts + [cur] if p.strip()]


class Session:
    def __init__(self, server, database):
        self.server = server
        self.database = database
        self.db = sqlite3.connect(server.file(database), isolation_level=None, timeout=30, check_same_thread=False)
        self.attached = set()

    def literal(self, token, params):
        if token.startswith('@'):
            if token[1:] not in params:
                raise SqlError(137, 'Must declare the scalar variable "%s".' % token)
            return params[token[1:]]
        if token.upper().startswith("N'"):
            token = token[1:]
        if token.startswith("'"):
            return token[1:-1].replace("''", "'")
        if token.startswith('[') or re.match(r'^[A-Za-z_]\w*$', token):
            return token.strip('[]')
        return float(token) if '.' in token else int(token)

    def name(self, db, table):
        if db.lower() == self.database.lower():
            return 'main.' + table
        if db.lower() not in self.attached:
            self.db.execute('attach database ? as "%s"' % db.lower(), (self.server.file(db),))
            self.attached.add(db.lower())
        return '%s.%s' % (db.lower(), table)

    def execute(self, sql, params):
        """Runs one statement; returns (description, rows, rowcount)."""
        m = re.match(r'(?is)^create\s+database\s+\[?(\w+)\]?$', sql)
        if m:
            self.server.create(m.group(1))
            return None, [], -1
        m = re.match(r'(?is)^backup\s+database\s+(\S+)\s+to\s+disk\s*=\s*(.+)$', sql)
        if m:
            src = sqlite3.connect(self.server.file(self.literal(m.group(1), params)))
            dst = sqlite3.connect(str(self.literal(m.group(2).strip(), params)).replace('\\', '/'))
            src.backup(dst)
            src.close()
            dst.close()
            return None, [], -1
        m = re.match(r'(?is)^exec(?:ute)?\s+(?:(\w+)\.(\w*)\.)?(\w+)\s*(.*)$', sql)
        if m:
            db = m.group(1) or self.database
            self.server.file(db)
            args = m.group(4).strip()
            if args.startswith('('):
                raise SqlError(102, "Incorrect syntax near '('.")
            values = [self.literal(a, params) for a in split_list(args, ',')]
            self.execute_sqlite('insert into %s (db, proc, args) values (?, ?, ?)' % self.name('master', 'exec_log'),
                                (db, m.group(3), json.dumps(values, ensure_ascii=False)))
            return None, [], -1
        sql = re.sub(r'\b([A-Za-z_]\w*)\.(?:\w+)?\.(\[?[A-Za-z_]\w*\]?)', lambda t: self.name(t.group(1), t.group(2)), sql)
        sql = re.sub(r'(?i)\bgetdate\(\)', "datetime('now','localtime')", sql)
        if re.search(r'(?i)\blimit\b', sql):
            raise SqlError(102, "Incorrect syntax near 'limit'.")
        sql = re.sub(r'(?is)^select\s+top\s+(\d+)\s+(.*)$', r'select \2 limit \1', sql)
        return self.execute_sqlite(sql, params)

    def execute_sqlite(self, sql, params):
        try:
            cur = self.db.execute(sql, params)
            rows = cur.fetchall()
        except sqlite3.Error as e:
            raise SqlError(50000, str(e))
        return cur.description, rows, cur.rowcount

    def run(self, statements, params, in_proc):
        out = b''
        for i, sql in enumerate(statements):
            more = 0x01 if i < len(statements) - 1 else 0
            token = 0xFF if in_proc else 0xFD
            try:
                desc, rows, count = self.execute(sql, params)
            except SqlError as e:
                out += error(e) + done(token, 0x02 | more)
                continue
            if desc:
                out += struct.pack('<BH', 0x81, len(desc))
                cols = [column([r[c] for r in rows]) for c in range(len(desc))]
                for (info, _), d in zip(cols, desc):
                    out += struct.pack('<IH', 0, 0x0009) + info + bvarchar(d[0])
                for r in rows:
                    out += b'\xD1' + b''.join(enc(v) for (_, enc), v in zip(cols, r))
                count = len(rows)
            out += done(token, more | (0x10 if count >= 0 else 0), max(count, 0))
        return out


class Handler(socketserver.BaseRequestHandler):
    def read(self):
        data = b''
        while True:
            head = self.recv(8)
            ptype, status, length = struct.unpack('>BBH', head[:4])
            data += self.recv(length - 8)
            if status & 0x01:
                return ptype, data

    def recv(self, n):
        buf = b''
        while len(buf) < n:
            chunk = self.request.recv(n - len(buf))
            if not chunk:
                raise EOFError
            buf += chunk
        return buf

    def send(self, data):
        size = 4088
        chunks = [data[i:i + size] for i in range(0, len(data), size)] or [b'']
        for i, c in enumerate(chunks):
            last = i == len(chunks) - 1
            self.request.sendall(struct.pack('>BBHHBB', 0x04, 1 if last else 0, len(c) + 8, 52, (i + 1) % 256, 0) + c)

    def handle(self):
        session = None
        try:
            while True:
                ptype, data = self.read()
                if ptype == 0x12:
                    self.send(self.prelogin())
                elif ptype == 0x10:
                    session = self.login(data)
                    if session is None:
                        return
                elif ptype == 0x01 and session:
                    text = data[struct.unpack('<I', data[:4])[0]:].decode('utf-16-le')
                    self.send(session.run(split_list(text, ';'), {}, False))
                elif ptype == 0x03 and session:
                    self.send(self.rpc(session, data))
                elif ptype == 0x06:
                    self.send(done(0xFD, 0x20))
        except EOFError:
            pass
        finally:
            if session:
                session.db.close()

    def prelogin(self):
        options = [(0, bytes([11, 0, 0x0C, 0x38, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
        head, body, offset = b'', b'', len(options) * 5 + 1
        for kind, value in options:
            head += struct.pack('>BHH', kind, offset + len(body), len(value))
            body += value
        return head + b'\xFF' + body

    def login(self, data):
        def field(at):
            offset, length = struct.unpack('<HH', data[at:at + 4])
            return data[offset:offset + length * 2]
        user = field(40).decode('utf-16-le')
        password = bytes(((b ^ 0xA5) << 4 & 0xF0) | ((b ^ 0xA5) >> 4) for b in field(44)).decode('utf-16-le')
        database = field(68).decode('utf-16-le') or 'master'
        server = self.server
        try:
            if user != server.user or password != server.password:
                raise SqlError(18456, "Login failed for user '%s'." % user, 14)
            session = Session(server, database)
        except SqlError as e:
            self.send(error(e) + done(0xFD, 0x02))
            return None
        ack = struct.pack('<B', 1) + bytes([0x74, 0, 0, 4]) + bvarchar('Microsoft SQL Server') + bytes([11, 0, 0, 0])
        self.send(envchange(1, database, 'master') + struct.pack('<BHB', 0xE3, 7, 7) + b'\x05' + COLLATION + b'\x00'
                  + struct.pack('<BH', 0xAD, len(ack)) + ack + done(0xFD))
        return session

    def rpc(self, session, data):
        r = Reader(data, struct.unpack('<I', data[:4])[0])
        if r.unpack('<H') != 0xFFFF or r.unpack('<H') != 10:
            return error(SqlError(2812, 'Only sp_executesql is served by the stand-in.')) + done(0xFE, 0x02)
        r.take(2)
        values = []
        try:
            while r.pos < len(data):
                name = r.text(r.unpack('B'))
                r.take(1)
                values.append((name.lstrip('@'), r.value()))
        except SqlError as e:
            return error(e) + done(0xFE, 0x02)
        out = session.run(split_list(values[0][1], ';'), dict(values[2:]), True)
        return out + struct.pack('<Bi', 0x79, 0) + done(0xFE)


class Server(socketserver.ThreadingTCPServer):
    allow_reuse_address = True
    daemon_threads = True

    def __init__(self, port, data, user, password):
        socketserver.ThreadingTCPServer.__init__(self, ('127.0.0.1', port), Handler)
        self.data, self.user, self.password = data, user, password
        os.makedirs(data, exist_ok=True)
        master = sqlite3.connect(os.path.join(data, 'master.db'), isolation_level=None)
        master.execute('create table if not exists sysdatabases (name text, dbid integer)')
        master.execute('create table if not exists exec_log (id integer primary key, db text, proc text, args text)')
        for i, name in enumerate(SYSTEM_DBS):
            if not master.execute('select 1 from sysdatabases where name = ?', (name,)).fetchall():
                master.execute('insert into sysdatabases values (?, ?)', (name, i + 1))
                sqlite3.connect(os.path.join(data, name + '.db')).close()
        master.close()

    def names(self):
        master = sqlite3.connect(os.path.join(self.data, 'master.db'))
        names = {n.lower(): n for (n,) in master.execute('select name from sysdatabases')}
        master.close()
        return names

    def file(self, name):
        found = self.names().get(str(name).lower())
        if found is None:
            raise SqlError(911, "Database '%s' does not exist. Make sure that the name is entered correctly." % name)
        return os.path.join(self.data, found + '.db')

    def create(self, name):
        if name.lower() in self.names():
            raise SqlError(1801, "Database '%s' already exists. Choose a different database name." % name)
        sqlite3.connect(os.path.join(self.data, name + '.db')).close()
        master = sqlite3.connect(os.path.join(self.data, 'master.db'), isolation_level=None, timeout=30)
        master.execute('insert into sysdatabases values (?, (select max(dbid) + 1 from sysdatabases))', (name,))
        master.close()


if __name__ == '__main__':
    parser = argparse.ArgumentParser(description='SQL Server stand-in (TDS 7.4 over SQLite)')
    parser.add_argument('--port', type=int, default=1433)
    parser.add_argument('--data', required=True)
    parser.add_argument('--user', default='sa')
    parser.add_argument('--password', required=True)
    a = parser.parse_args()
    server = Server(a.port, a.data, a.user, a.password)
    print('listening on 127.0.0.1:%d' % a.port, flush=True)
    server.serve_forever()

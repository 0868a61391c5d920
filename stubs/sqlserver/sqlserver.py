#!/usr/bin/env python3
"""Stands in for SQL Server on this machine, for the program's SqlClient (TDS 7.4 over TCP).

Each database is one SQLite file, <name>.sqlite, in the data folder it is given. It answers
pre-login (no encryption), LOGIN7 (any user and password), SQL batches and sp_executesql calls.
Only the SQL that SQLite can't take is translated: IF [NOT] EXISTS (SELECT name FROM
master.dbo.sysdatabases WHERE name = N'...') CREATE|DROP DATABASE [...] works on the files; every
other statement goes to SQLite as written. SQLite's errors come back as SQL Server errors.

    python3 sqlserver.py DATA_FOLDER [--port 1433] [--host 127.0.0.1]
"""
import argparse
import os
import re
import socketserver
import sqlite3
import struct

COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])  # SQL_Latin1_General_CP1_CI_AS
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
CREATE_OR_DROP = re.compile(
    r"^\s*IF\s+(NOT\s+)?EXISTS\s*\(\s*SELECT\s+name\s+FROM\s+master\.dbo\.sysdatabases\s+WHERE\s+"
    r"name\s*=\s*N'((?:[^']|'')*)'\s*\)\s*(CREATE|DROP)\s+DATABASE\s+\[((?:[^\]]|\]\])*)\]\s*$",
    re.IGNORECASE)
FROM_TABLES = re.compile(r"\b(?:FROM|JOIN)\s+\[?(\w+)\]?", re.IGNORECASE)


class SqlError(Exception):
    def __init__(self, number, message):
        super().__init__(message)
        self.number = number


def to_sql_error(e):
    """The SQL Server error that matches SQLite's message."""
    text = str(e)
    m = re.match(r"table (\S+) already exists", text)
    if m:
        return SqlError(2714, "There is already an object named '%s' in the database." % m.group(1))
    m = re.match(r"no such column: (\S+)", text)
    if m:
        return SqlError(207, "Invalid column name '%s'." % m.group(1))
    m = re.match(r"no such table: (\S+)", text)
    if m:
        return SqlError(208, "Invalid object name '%s'." % m.group(1))
    m = re.match(r"UNIQUE constraint failed: (\w+)\.", text)
    if m:
        return SqlError(2627, "Violation of PRIMARY KEY constraint. Cannot insert duplicate key in object "
                              "'dbo.%s'." % m.group(1))
    if "syntax error" in text:
        return SqlError(102, "Incorrect syntax: " + text)
    return SqlError(50000, text)


def b_varchar(s):
    return bytes([len(s)]) + s.encode("utf-16-le")


def us_varchar(s):
    return struct.pack("<H", len(s)) + s.encode("utf-16-le")


def done(token, status, count=0, curcmd=0xC1):
    return struct.pack("<BHHQ", token, status, curcmd, count)


def error_token(number, message):
    body = struct.pack("<iBB", number, 1, 16) + us_varchar(message) + b_varchar("SQLSTANDIN") + b_varchar("")
    body += struct.pack("<i", 1)
    return struct.pack("<BH", 0xAA, len(body)) + body


def envchange(kind, new, old=b"\x00"):
    body = bytes([kind]) + new + old
    return struct.pack("<BH", 0xE3, len(body)) + body


class Reader:
    """Reads the parts of a request payload in order."""

    def __init__(self, data, pos=0):
        self.data, self.pos = data, pos

    def take(self, n):
        part = self.data[self.pos:self.pos + n]
        self.pos += n
        return part

    def unpack(self, fmt):
        return struct.unpack(fmt, self.take(struct.calcsize(fmt)))[0]

    def plp(self):
        total = self.unpack("<Q")
        if total == 0xFFFFFFFFFFFFFFFF:
            return None
        chunks = b""
        while True:
            size = self.unpack("<I")
            if size == 0:
                return chunks
            chunks += self.take(size)

    def param_value(self):
        """One RPC parameter's TYPE_INFO and value: an int (INTN) or a string (NVARCHAR, NCHAR)."""
        kind = self.unpack("<B")
        if kind == 0x26:
            self.take(1)
            size = self.unpack("<B")
            return None if size == 0 else self.unpack({1: "<B", 2: "<h", 4: "<i", 8: "<q"}[size])
        if kind in (0xE7, 0xEF):
            maxlen = self.unpack("<H")
            self.take(5)
            if maxlen == 0xFFFF:
                raw = self.plp()
            else:
                size = self.unpack("<H")
                raw = None if size == 0xFFFF else self.take(size)
            return None if raw is None else raw.decode("utf-16-le")
        raise SqlError(50000, "Parameter type 0x%02X is not taken by this server." % kind)


class Session(socketserver.BaseRequestHandler):
    folder = "."

    def setup(self):
        self.packet_size = 4096
        self.database = "master"

    def read_message(self):
        kind, payload = None, b""
        while True:
            header = self.recv_exact(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            payload += self.recv_exact(length - 8) or b""
            if status & 0x01:
                return kind, payload

    def recv_exact(self, n):
        data = b""
        while len(data) < n:
            part = self.request.recv(n - len(data))
            if not part:
                return None
            data += part
        return data

    def send(self, payload, kind=0x04):
        room = self.packet_size - 8
        chunks = [payload[i:i + room] for i in range(0, len(payload), room)] or [b""]
        for i, chunk in enumerate(chunks):
            last = 0x01 if i == len(chunks) - 1 else 0x00
            self.request.sendall(struct.pack(">BBHHBB", kind, last, len(chunk) + 8, 0, i % 256, 0) + chunk)

    def handle(self):
        while True:
            kind, payload = self.read_message()
            if kind is None:
                return
            if kind == 0x12:
                self.send(self.prelogin())
            elif kind == 0x10:
                self.send(self.login(payload))
            elif kind == 0x01:
                self.send(self.batch(payload))
            elif kind == 0x03:
                self.send(self.rpc(payload))
            elif kind == 0x06:
                self.send(done(0xFD, DONE_ATTN))

    def prelogin(self):
        options = [(0x00, bytes([15, 0, 0x07, 0xD0, 0, 0])), (0x01, b"\x02"), (0x02, b"\x00"), (0x04, b"\x00")]
        offset = 5 * len(options) + 1
        head, body = b"", b""
        for token, value in options:
            head += struct.pack(">BHH", token, offset + len(body), len(value))
            body += value
        return head + b"\xFF" + body

    def login(self, payload):
        self.packet_size = min(max(struct.unpack("<I", payload[8:12])[0], 512), 32767)
        offset, chars = struct.unpack("<HH", payload[68:72])
        name = payload[offset:offset + 2 * chars].decode("utf-16-le") or "master"
        if name.lower() != "master" and not os.path.exists(self.database_file(name)):
            message = 'Cannot open database "%s" requested by the login. The login failed.' % name
            return error_token(4060, message) + done(0xFD, DONE_ERROR)
        self.database = name
        ack = struct.pack("<B", 1) + bytes([0x74, 0x00, 0x00, 0x04]) + b_varchar("Microsoft SQL Server")
        ack += bytes([15, 0, 0x07, 0xD0])
        return (envchange(1, b_varchar(name), b_varchar("master"))
                + envchange(7, bytes([len(COLLATION)]) + COLLATION)
                + envchange(4, b_varchar(str(self.packet_size)), b_varchar("4096"))
                + struct.pack("<BH", 0xAD, len(ack)) + ack
                + done(0xFD, 0))

    def database_file(self, name):
        return os.path.join(self.folder, name + ".sqlite")

    def open_database(self):
        """The session's database, opened for each request, so that a dropped one is not kept."""
        if self.database.lower() == "master":
            return sqlite3.connect(":memory:", isolation_level=None)
        return sqlite3.connect(self.database_file(self.database), isolation_level=None)

    @staticmethod
    def skip_headers(payload):
        return struct.unpack("<I", payload[:4])[0] if len(payload) >= 4 else 0

    def batch(self, payload):
        sql = payload[self.skip_headers(payload):].decode("utf-16-le")
        try:
            return self.execute(sql, {}, 0xFD) + done(0xFD, 0)
        except SqlError as e:
            return error_token(e.number, str(e)) + done(0xFD, DONE_ERROR)

    def rpc(self, payload):
        r = Reader(payload, self.skip_headers(payload))
        name_length = r.unpack("<H")
        proc = r.unpack("<H") if name_length == 0xFFFF else r.take(2 * name_length).decode("utf-16-le")
        r.take(2)
        try:
            if proc not in (10, "sp_executesql"):
                raise SqlError(2812, "Could not find stored procedure '%s'." % proc)
            values = []
            while r.pos < len(r.data):
                name = r.take(2 * r.unpack("<B")).decode("utf-16-le")
                r.take(1)
                values.append((name.lstrip("@"), r.param_value()))
            sql = values[0][1]
            tokens = self.execute(sql, dict(values[2:]), 0xFF)
            return tokens + struct.pack("<Bi", 0x79, 0) + done(0xFE, 0)
        except SqlError as e:
            return error_token(e.number, str(e)) + done(0xFE, DONE_ERROR)

    def execute(self, sql, params, done_token):
        """The tokens of one statement's result: rows or a row count."""
        m = CREATE_OR_DROP.match(sql)
        if m:
            exists = os.path.exists(self.database_file(m.group(2).replace("''", "'")))
            target = self.database_file(m.group(4).replace("]]", "]"))
            if exists != bool(m.group(1)):
                if m.group(3).upper() == "CREATE":
                    sqlite3.connect(target).close()
                elif os.path.exists(target):
                    os.remove(target)
            return done(done_token, DONE_MORE if done_token == 0xFF else 0)
        db = self.open_database()
        try:
            cursor = db.execute(sql, params)
            if cursor.description is None:
                return done(done_token, DONE_COUNT | DONE_MORE, max(cursor.rowcount, 0), 0xC3)
            rows = cursor.fetchall()
            names = [d[0] for d in cursor.description]
            ints = self.int_columns(db, sql)
        except sqlite3.Error as e:
            raise to_sql_error(e)
        finally:
            db.close()
        is_int = [n.lower() in ints for n in names]
        tokens = struct.pack("<BH", 0x81, len(names))
        for name, whole in zip(names, is_int):
            kind = b"\x26\x04" if whole else b"\xE7" + struct.pack("<H", 8000) + COLLATION
            tokens += struct.pack("<IH", 0, 0x0001) + kind + b_varchar(name)
        for row in rows:
            tokens += b"\xD1"
            for value, whole in zip(row, is_int):
                if value is None:
                    tokens += b"\x00" if whole else b"\xFF\xFF"
                elif whole:
                    tokens += struct.pack("<Bi", 4, int(value))
                else:
                    text = str(value).encode("utf-16-le")
                    tokens += struct.pack("<H", len(text)) + text
        return tokens + done(done_token, DONE_COUNT | DONE_MORE, len(rows))

    @staticmethod
    def int_columns(db, sql):
        """Lower-case names of the Int columns of the tables that the statement reads."""
        names = set()
        for table in FROM_TABLES.findall(sql):
            for column in db.execute("PRAGMA table_info(%s)" % table).fetchall():
                if "INT" in (column[2] or "").upper():
                    names.add(column[1].lower())
        return names


def main():
    parser = argparse.ArgumentParser(description="Stand-in for SQL Server, over SQLite files.")
    parser.add_argument("folder")
    parser.add_argument("--port", type=int, default=1433)
    parser.add_argument("--host", default="127.0.0.1")
    args = parser.parse_args()
    os.makedirs(args.folder, exist_ok=True)
    Session.folder = args.folder
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    socketserver.ThreadingTCPServer.daemon_threads = True
    with socketserver.ThreadingTCPServer((args.host, args.port), Session) as server:
        server.serve_forever()


if __name__ == "__main__":
    main()

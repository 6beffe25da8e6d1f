#!/usr/bin/env python3
"""Makes the small icon database that ships with the app, src/Velvotro/Db/icons.db: the schema
SqLiteIconRepository reads (tables Icons and Variables, as linq2db creates them) and a few icons of
our own, each stored as the protobuf bytes of a Velvotro.Interfaces.Icon (field numbers from its ProtoMember tags).
Run: python3 stubs/IconDatabase/make_icons_db.py"""
import os, sqlite3

PLATFORMS = {"Windows": 2, "IOS": 3, "Android_L": 4}  # Velvotro.PlatformType values
ICONS = [  # OriginId, name, platform, category, popularity, tags, SVG body
    (1001, "Up Arrow", "IOS", "Arrows", 90, ["up", "arrow"], '<path d="M12 3l7 8h-4v10H9V11H5z"/>'),
    (1002, "Right Arrow", "IOS", "Arrows", 70, ["right", "arrow"], '<path d="M21 12l-8 7v-4H3V9h10V5z"/>'),
    (1003, "Circle", "IOS", "Shapes", 80, ["circle", "round"], '<circle cx="12" cy="12" r="9"/>'),
    (1004, "Star", "IOS", "Shapes", 60, ["star"], '<polygon points="12,2 15,9 22,9 16.5,13.5 18.5,21 12,16.5 5.5,21 7.5,13.5 2,9 9,9"/>'),
    (2001, "Down Arrow", "Windows", "Arrows", 50, ["down", "arrow"], '<path d="M12 21l-7-8h4V3h6v10h4z"/>'),
    (2002, "Square", "Windows", "Shapes", 40, ["square", "box"], '<rect x="4" y="4" width="16" height="16"/>'),
    (3001, "Left Arrow", "Android_L", "Arrows", 30, ["left", "arrow"], '<path d="M3 12l8-7v4h10v6H11v4z"/>'),
    (3002, "Triangle", "Android_L", "Shapes", 20, ["triangle"], '<polygon points="12,3 22,21 2,21"/>'),
]

def varint(n):
    out = bytearray()
    while True:
        out.append((n & 0x7F) | (0x80 if n > 0x7F else 0))
        n >>= 7
        if not n:
            return bytes(out)

def field(number, value):
    if isinstance(value, int):
        return varint(number << 3) + varint(value)
    data = value.encode("utf-8")
    return varint(number << 3 | 2) + varint(len(data)) + data

def icon(origin_id, name, platform, category, popularity, tags, body):
    svg = '<svg xmlns="http://www.w3.org/2000/svg" viewBox="0 0 24 24">' + body + "</svg>"
    return (field(1, str(origin_id)) + field(2, origin_id) + field(4, name) + field(5, PLATFORMS[platform])
            + field(6, category) + b"".join(field(7, t) for t in tags) + field(9, popularity) + field(10, svg))

path = os.path.join(os.path.dirname(os.path.abspath(__file__)), "..", "..", "src", "Velvotro", "Db", "icons.db")
if os.path.exists(path):
    os.remove(path)
db = sqlite3.connect(path)
db.executescript("""
CREATE TABLE [Icons] ([ID] INTEGER NOT NULL, [Category] NVarChar(255) NULL, [Platform] NVarChar(255) NULL,
    [Popularity] INTEGER NOT NULL, [Data] VarBinary NULL, CONSTRAINT [PK_Icons] PRIMARY KEY ([ID]));
CREATE TABLE [Variables] ([Key] NVarChar(255) NULL, [Value] NVarChar(255) NULL, CONSTRAINT [PK_Variables] PRIMARY KEY ([Key]));
INSERT INTO [Variables] VALUES ('dbVersion', '1');
""")
db.executemany("INSERT INTO [Icons] VALUES (?, ?, ?, ?, ?)",
               [(i[0], i[3], i[2], i[4], icon(*i)) for i in ICONS])
db.commit()
db.execute("VACUUM")
db.close()

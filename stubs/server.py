#!/usr/bin/env python3
"""Stand-in for the hosts the TrackMe client talks to over HTTP:

  * the tracking server at Config.URLHeader (http://<server>:<port><folder>): requests.<ext>,
    export.<ext>, upload.<ext>, gm.<ext> and the files under <folder>/routes/ and <folder>/pics/;
  * the URL-shortening service used by Comm.GenerateShortURL (http://tinyurl.com/api-create.php?url=...);
  * any other host, e.g. http://www.google.com used as a connectivity check (a plain 200 page).

Start:   python3 stubs/server.py <port> <datadir>
then run the client with http_proxy=http://127.0.0.1:<port>. Requests arrive with absolute URLs
(proxy style) or plain paths; both work. <datadir> holds trackme.db (sqlite), routes/, pics/ and
mail.txt, where action=sendemail appends its mails. Python 3.11 standard library only.

Result codes (plain text "Result:N", export answers "<Result>N</Result>"):
  0 ok, 1 wrong password, 3 username or password missing; action-specific: findclosestbuddy
  6 this user has no positions / 7 no other user has any; addtrip, renametrip and deletetrip
  6 no trip name; renametrip 7 no new name, 8 trip not found or new name taken; deletetrip
  7 trip not found; upload.<ext> 6 no file part. Every action creates an unknown user on first
  use (the client tells its users it will), so code 1 only ever means a wrong password. The db
  (client version) parameter is not checked. Answers carry no trailing newline: the client compares
  some of them whole. upload.<ext> with action=kml stores the file as routes/<user>.kml.
"""
import hashlib, html, math, mimetypes, os, re, sqlite3, sys, threading
from datetime import datetime
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import unquote
from xml.sax.saxutils import escape, quoteattr

SCHEMA = """
CREATE TABLE IF NOT EXISTS users (id INTEGER PRIMARY KEY, name TEXT UNIQUE NOT NULL, password TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS trips (id INTEGER PRIMARY KEY, user_id INTEGER NOT NULL, name TEXT NOT NULL,
    UNIQUE (user_id, name));
CREATE TABLE IF NOT EXISTS icons (id INTEGER PRIMARY KEY, name TEXT UNIQUE NOT NULL, url TEXT NOT NULL);
CREATE TABLE IF NOT EXISTS positions (id INTEGER PRIMARY KEY, user_id INTEGER NOT NULL, trip_id INTEGER,
    lat REAL NOT NULL, lon REAL NOT NULL, speed REAL, altitude REAL, date_added TEXT, date_occurred TEXT,
    icon TEXT, comments TEXT, image_url TEXT);
CREATE TABLE IF NOT EXISTS short_urls (id INTEGER PRIMARY KEY, url TEXT NOT NULL);
"""
ICONS = [("Car", "http://maps.google.com/mapfiles/kml/shapes/cabs.png"),
         ("Walk", "http://maps.google.com/mapfiles/kml/shapes/hiker.png"),
         ("Bike", "http://maps.google.com/mapfiles/kml/shapes/cycling.png"),
         ("Food", "http://maps.google.com/mapfiles/kml/shapes/dining.png"),
         ("Photo", "http://maps.google.com/mapfiles/kml/shapes/camera.png")]
SHORT_HOSTS = ("tinyurl.com", "www.tinyurl.com")
SHORT_OFFSET = 36 ** 3          # short ids look like "1001", "1002", ...
EARTH_MILES = 3958.8

DATA = DB = None                # set in main(): data folder and the shared sqlite connection
LOCK = threading.Lock()         # all database work and file writes happen under this lock


# ---------------------------------------------------------------- helpers

def parse_query(query):
    """The client does not encode its values: split on '&', the first '=' splits name/value."""
    out = {}
    for part in query.split("&"):
        if part:
            name, _, value = part.partition("=")
            out[unquote(name).lower()] = unquote(value)
    return out


def norm_date(text):
    """'2026-12-5 9:3:0' (or any Y M D [h m s] digit groups) -> '2026-12-05 09:03:00'; None if not a date."""
    nums = re.findall(r"\d+", text or "")
    if len(nums) < 3:
        return None
    try:
        return datetime(*[int(n) for n in (nums + ["0"] * 3)[:6]]).strftime("%Y-%m-%d %H:%M:%S")
    except ValueError:
        return None


def num(text):
    try:
        return float(text) if math.isfinite(float(text)) else None
    except (TypeError, ValueError):
        return None


def safe_name(name):
    """A single file name usable inside routes/ or pics/ (no folders, no leading dots)."""
    name = re.sub(r'[\\/:*?"<>|\x00-\x1f]', "_", name or "").lstrip(".")
    return name or None


def miles(lat1, lon1, lat2, lon2):
    p1, p2 = math.radians(lat1), math.radians(lat2)
    dp, dl = p2 - p1, math.radians(lon2 - lon1)
    a = math.sin(dp / 2) ** 2 + math.cos(p1) * math.cos(p2) * math.sin(dl / 2) ** 2
    return 2 * EARTH_MILES * math.asin(min(1.0, math.sqrt(a)))


def to_base36(n):
    return (to_base36(n // 36) if n >= 36 else "") + "0123456789abcdefghijklmnopqrstuvwxyz"[n % 36]


def parse_multipart(content_type, body):
    """Returns ({field: value}, [(filename, bytes)]) for a multipart/form-data body."""
    fields, files = {}, []
    m = re.search(r'boundary="?([^";]+)"?', content_type or "")
    for part in body.split(b"--" + m.group(1).encode("latin-1"))[1:] if m else []:
        if part.startswith(b"--"):
            break
        head, sep, data = part.partition(b"\r\n\r\n")
        if not sep:
            continue
        if data.endswith(b"\r\n"):
            data = data[:-2]
        head = head.decode("utf-8", "replace")
        name, filename = re.search(r'\bname="([^"]*)"', head), re.search(r'\bfilename="([^"]*)"', head)
        if filename:
            files.append((filename.group(1), data))
        elif name:
            fields[name.group(1).lower()] = data.decode("utf-8", "replace")
    return fields, files


# ---------------------------------------------------------------- database work (called under LOCK)

def auth(q):
    """(user id, None) or (None, error code); an unknown user is created with the given password."""
    user, password = q.get("username", ""), q.get("password", "")
    if not user or not password:
        return None, 3
    digest = hashlib.sha256(password.encode("utf-8")).hexdigest()
    row = DB.execute("SELECT id, password FROM users WHERE name=?", (user,)).fetchone()
    if row is None:
        return DB.execute("INSERT INTO users (name, password) VALUES (?, ?)", (user, digest)).lastrowid, None
    return (row[0], None) if row[1] == digest else (None, 1)


def find_trip(uid, name):
    row = DB.execute("SELECT id FROM trips WHERE user_id=? AND name=?", (uid, name)).fetchone()
    return row[0] if row else None


def position_filter(uid, q):
    """WHERE clause (on alias p) for this user's positions by tripname / datefrom / dateto; None on a bad date."""
    sql, args = "p.user_id=?", [uid]
    trip = q.get("tripname", "")
    if trip == "<None>":
        sql += " AND p.trip_id IS NULL"
    elif trip:
        sql += " AND p.trip_id IN (SELECT id FROM trips WHERE user_id=? AND name=?)"
        args += [uid, trip]
    for key, op in (("datefrom", ">="), ("dateto", "<=")):
        if q.get(key):
            date = norm_date(q[key])
            if date is None:
                return None, None
            sql += " AND p.date_occurred %s ?" % op
            args.append(date)
    return sql, args


def act_upload(uid, q):
    lat, lon = num(q.get("lat")), num(q.get("long"))
    if lat is None or lon is None:
        return "Error: lat and long are required"
    now = datetime.now().strftime("%Y-%m-%d %H:%M:%S")
    added = norm_date(q.get("dateadded")) or q.get("dateadded") or now
    occurred = norm_date(q.get("dateoccurred")) or q.get("dateoccurred") or added
    trip = None
    if q.get("tripname"):
        trip = find_trip(uid, q["tripname"]) or DB.execute(
            "INSERT INTO trips (user_id, name) VALUES (?, ?)", (uid, q["tripname"])).lastrowid
    DB.execute("INSERT INTO positions (user_id, trip_id, lat, lon, speed, altitude, date_added, date_occurred,"
               " icon, comments, image_url) VALUES (?, ?, ?, ?, ?, ?, ?, ?, ?, ?, ?)",
               (uid, trip, lat, lon, num(q.get("speed")), num(q.get("altitude")), added, occurred,
                q.get("iconname") or None, q.get("comments") or None, q.get("imageurl") or None))
    return "Result:0"


def act_sendemail(uid, q):
    if not q.get("to"):
        return "Error: no recipient"
    with open(os.path.join(DATA, "mail.txt"), "a", encoding="utf-8", newline="") as f:
        f.write("Date: %s\r\nFrom: %s\r\nTo: %s\r\n\r\n%s\r\n%s\r\n" % (
            datetime.now().strftime("%Y-%m-%d %H:%M:%S"), q["username"], q["to"], q.get("body", ""), "-" * 40))
    return "Result:0"


LAST_POSITION = "SELECT lat, lon, date_occurred FROM positions WHERE user_id=? ORDER BY date_occurred DESC, id DESC"


def act_findclosestbuddy(uid, q):
    me = DB.execute(LAST_POSITION, (uid,)).fetchone()
    if me is None:
        return "Result:6"
    best = None
    for (other,) in DB.execute("SELECT DISTINCT user_id FROM positions WHERE user_id<>?", (uid,)).fetchall():
        lat, lon, date = DB.execute(LAST_POSITION, (other,)).fetchone()
        distance = miles(me[0], me[1], lat, lon)
        if best is None or distance < best[0]:
            best = (distance, date)
    return "Result:7" if best is None else "Result:0|%.2f|%s" % best


def act_delete(uid, q):
    where, args = position_filter(uid, q)
    if where is None:
        return "Error: bad date"
    DB.execute("DELETE FROM positions WHERE id IN (SELECT p.id FROM positions p WHERE %s)" % where, args)
    return "Result:0"


def act_gettriplist(uid, q):
    rows = DB.execute("SELECT name FROM trips WHERE user_id=? ORDER BY name", (uid,)).fetchall()
    return "Result:" + "|".join(r[0] for r in rows)


def act_geticonlist(uid, q):
    return "Result:" + "|".join(r[0] for r in DB.execute("SELECT name FROM icons ORDER BY name").fetchall())


def act_addtrip(uid, q):
    if not q.get("tripname"):
        return "Result:6"
    if find_trip(uid, q["tripname"]) is None:       # adding an existing trip is a no-op
        DB.execute("INSERT INTO trips (user_id, name) VALUES (?, ?)", (uid, q["tripname"]))
    return "Result:0"


def act_renametrip(uid, q):
    if not q.get("tripname"):
        return "Result:6"
    if not q.get("newname"):
        return "Result:7"
    trip = find_trip(uid, q["tripname"])
    if trip is None or find_trip(uid, q["newname"]) not in (None, trip):
        return "Result:8"
    DB.execute("UPDATE trips SET name=? WHERE id=?", (q["newname"], trip))
    return "Result:0"


def act_deletetrip(uid, q):
    if not q.get("tripname"):
        return "Result:6"
    trip = find_trip(uid, q["tripname"])
    if trip is None:
        return "Result:7"
    DB.execute("DELETE FROM positions WHERE trip_id=?", (trip,))
    DB.execute("DELETE FROM trips WHERE id=?", (trip,))
    return "Result:0"


ACTIONS = {name[4:]: func for name, func in globals().items() if name.startswith("act_")}


def make_kml(user, rows):
    out = ['<?xml version="1.0" encoding="UTF-8"?>', '<kml xmlns="http://www.opengis.net/kml/2.2">',
           "<Document>", "<name>%s</name>" % escape(user)]
    for icon_id, url in sorted({(r["icon_id"], r["icon_url"]) for r in rows if r["icon_id"]}):
        out.append('<Style id="icon%d"><IconStyle><Icon><href>%s</href></Icon></IconStyle></Style>'
                   % (icon_id, escape(url)))
    for r in rows:
        desc = "Trip: %s<br/>Speed: %s<br/>Altitude: %s" % (
            html.escape(r["trip"] or "<None>"), r["speed"] or 0, r["altitude"] or 0)
        if r["comments"]:
            desc += "<br/>" + html.escape(r["comments"])
        if r["image_url"]:
            desc += '<br/><img src=%s/>' % quoteattr(r["image_url"])
        style = "<styleUrl>#icon%d</styleUrl>" % r["icon_id"] if r["icon_id"] else ""
        out.append("<Placemark><name>%s</name><description>%s</description>%s"
                   "<Point><coordinates>%r,%r,%r</coordinates></Point></Placemark>"
                   % (escape(r["date_occurred"]), escape(desc), style, r["lon"], r["lat"], r["altitude"] or 0.0))
    return "\n".join(out + ["</Document>", "</kml>", ""])


def make_gpx(user, rows):
    out = ['<?xml version="1.0" encoding="UTF-8"?>',
           '<gpx version="1.1" creator="TrackMe stand-in server" xmlns="http://www.topografix.com/GPX/1/1">',
           "<trk><name>%s</name><trkseg>" % escape(user)]
    for r in rows:
        item = '<trkpt lat="%r" lon="%r">' % (r["lat"], r["lon"])
        if r["altitude"] is not None:
            item += "<ele>%r</ele>" % r["altitude"]
        if norm_date(r["date_occurred"]):
            item += "<time>%s</time>" % norm_date(r["date_occurred"]).replace(" ", "T")
        if r["comments"]:
            item += "<desc>%s</desc>" % escape(r["comments"])
        out.append(item + "</trkpt>")
    return "\n".join(out + ["</trkseg></trk>", "</gpx>", ""])


# ---------------------------------------------------------------- HTTP

class Handler(BaseHTTPRequestHandler):
    server_version = "TrackMeStandIn/1.0"       # protocol_version stays HTTP/1.0: one request per connection

    def do_GET(self):
        self.route(None)

    def do_POST(self):
        if self.headers.get("Expect", "").lower() == "100-continue":
            self.wfile.write(b"HTTP/1.1 100 Continue\r\n\r\n")
            self.wfile.flush()
        self.route(self.rfile.read(int(self.headers.get("Content-Length") or 0)))

    def reply(self, body, ctype="text/plain; charset=utf-8", code=200, headers=()):
        data = body.encode("utf-8") if isinstance(body, str) else body
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def route(self, body):
        target, host = self.path, self.headers.get("Host", "")
        m = re.match(r"(?i)^[a-z][a-z0-9+.-]*://([^/?#]*)(.*)$", target)
        if m:
            host, target = m.group(1), m.group(2) or "/"
        host = host.rsplit("@", 1)[-1].split(":")[0].lower()
        path, _, query = target.split("#")[0].partition("?")
        try:
            if host in SHORT_HOSTS:
                return self.shortener(path, query)
            for folder in ("routes", "pics"):
                if "/%s/" % folder in path:
                    return self.serve_file(folder, unquote(path.rsplit("/%s/" % folder, 1)[1]))
            base, _, ext = path.rstrip("/").rsplit("/", 1)[-1].lower().partition(".")
            page = {"requests": self.requests, "export": self.export, "upload": self.upload,
                    "gm": self.gm}.get(base) if ext else None
            if page:
                return page(query, body)
            self.reply("<html><body><p>It works: %s</p></body></html>" % html.escape(host or "localhost"),
                       "text/html; charset=utf-8")
        except Exception as e:                  # keep serving; the client shows the text
            self.log_error("error: %r", e)
            self.reply("Server error: %s" % e, code=500)

    def requests(self, query, body):
        q = parse_query(query)
        if q.get("action", "").lower() == "sendemail" and "&body=" in query:
            head, _, rest = query.partition("&body=")  # the body may hold '&' from a long link
            text, sep, tail = rest.partition("&db=")
            q = parse_query(head + sep + tail)
            q["body"] = unquote(text)
        action = ACTIONS.get(q.get("action", "").lower())
        if action is None:
            return self.reply("Unknown action: %s" % q.get("action", ""))
        with LOCK, DB:
            uid, err = auth(q)
            answer = "Result:%d" % err if err else action(uid, q)
        self.reply(answer)

    def export(self, query, body):
        q = parse_query(query)
        kind = q.get("action", "").lower()
        if kind not in ("kml", "gpx"):
            return self.reply("Unknown export type: %s" % kind)
        with LOCK, DB:
            uid, err = auth(q)
            if err:
                return self.reply("<Result>%d</Result>" % err, "text/xml")
            where, args = position_filter(uid, q)
            if where is None:
                return self.reply("Error: bad date")
            cursor = DB.cursor()
            cursor.row_factory = sqlite3.Row
            rows = cursor.execute("SELECT p.*, t.name AS trip, i.id AS icon_id, i.url AS icon_url FROM positions p"
                                  " LEFT JOIN trips t ON t.id=p.trip_id LEFT JOIN icons i ON i.name=p.icon"
                                  " WHERE %s ORDER BY p.date_occurred, p.id" % where, args).fetchall()
            path = os.path.join(DATA, "routes", safe_name(q["username"] + "." + kind))
            with open(path, "w", encoding="utf-8") as f:
                f.write((make_kml if kind == "kml" else make_gpx)(q["username"], rows))
        self.reply("<Result>0</Result>", "text/xml")

    def upload(self, query, body):
        q, files = parse_multipart(self.headers.get("Content-Type"), body or b"")
        with LOCK, DB:
            uid, err = auth(q)
            if err:
                return self.reply("Result:%d" % err)
            if not files or not files[0][0]:
                return self.reply("Result:6")
            action = q.get("action", "").lower()
            if action == "pic":
                folder, name = "pics", safe_name(q.get("newname") or files[0][0].replace("\\", "/").split("/")[-1])
            elif action == "kml":
                folder, name = "routes", safe_name(q["username"] + ".kml")
            else:
                return self.reply("Unknown upload action: %s" % action)
            if not name:
                return self.reply("Result:6")
            with open(os.path.join(DATA, folder, name), "wb") as f:
                f.write(files[0][1])
        self.reply("Result:0")

    def gm(self, query, body):
        q = parse_query(query)
        lat, lon = num(q.get("lat")), num(q.get("long"))
        if lat is None or lon is None:
            return self.reply("<html><body><p>No valid position given</p></body></html>", "text/html", 400)
        self.reply("<html><head><title>TrackMe position</title></head><body><h1>Position</h1>"
                   "<p>Latitude: %r<br/>Longitude: %r</p><p><a href=\"http://maps.google.com/maps?q=%r,%r\">"
                   "Map</a></p></body></html>" % (lat, lon, lat, lon), "text/html; charset=utf-8")

    def serve_file(self, folder, name):
        path = os.path.join(DATA, folder, safe_name(name) or "-")
        if "/" in name or not os.path.isfile(path):
            return self.reply("Not found", code=404)
        with open(path, "rb") as f:
            data = f.read()
        self.reply(data, mimetypes.guess_type(path)[0] or "application/octet-stream")

    def shortener(self, path, query):
        if path.rstrip("/").endswith("/api-create.php"):
            url = unquote(query.partition("url=")[2]) if query.startswith("url=") else parse_query(query).get("url")
            if not url:
                return self.reply("Error", code=400)
            with LOCK, DB:
                key = DB.execute("INSERT INTO short_urls (url) VALUES (?)", (url,)).lastrowid
            return self.reply("http://tinyurl.com/" + to_base36(key + SHORT_OFFSET))
        key = path.strip("/").lower()
        key = int(key, 36) - SHORT_OFFSET if re.fullmatch("[0-9a-z]{1,12}", key) else None
        with LOCK:
            row = DB.execute("SELECT url FROM short_urls WHERE id=?", (key,)).fetchone()
        if row is None:
            return self.reply("Not found", code=404)
        self.reply("Moved: %s" % row[0], code=301, headers=[("Location", row[0])])


def main():
    global DATA, DB
    if len(sys.argv) != 3 or not sys.argv[1].isdigit():
        sys.exit("usage: python3 stubs/server.py <port> <datadir>")
    port, DATA = int(sys.argv[1]), os.path.abspath(sys.argv[2])
    for folder in ("routes", "pics"):
        os.makedirs(os.path.join(DATA, folder), exist_ok=True)
    DB = sqlite3.connect(os.path.join(DATA, "trackme.db"), check_same_thread=False)
    with DB:
        DB.executescript(SCHEMA)
        DB.executemany("INSERT OR IGNORE INTO icons (name, url) VALUES (?, ?)", ICONS)
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print("TrackMe stand-in server on 127.0.0.1:%d, data in %s" % (port, DATA), flush=True)
    print("mail file: %s" % os.path.join(DATA, "mail.txt"), flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()

#!/usr/bin/env python3
"""Stand-in for an Elasticsearch 7 (7.17.5) HTTP endpoint, for the project's log appender
(AllevikLog4NetESAppender) and client (AllevikElasticSearchClient) talking through
NEST / Elasticsearch.Net 7.17.5. Documents are kept in memory, answers are computed from them.

Serves what they send (and the tests read): GET / (with the X-elastic-product header),
POST /{index}/_bulk index actions (an index is created on its first document),
POST /{index}/_search, PUT /{index}/_alias/{name} and GET /_alias/{name}.
Mapping follows ES 7 dynamic mapping: strings become `text` (lower-cased word tokens, an
approximation of the standard analyzer) with an exact `.keyword` sub-field (ignore_above 256);
strings in strict_date_optional_time form (with a day) become `date`.
Queries: bool, term, terms, wildcard, range (a search without a query matches all).

Start: python3 server.py [port]   (or env ES_STUB_PORT; default 9200; listens on 127.0.0.1)
"""
import base64, json, operator, os, re, sys, threading, time, traceback
from datetime import datetime, timedelta, timezone
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, unquote, urlsplit

LOCK = threading.RLock()
IDX = {}  # name -> {docs: {id: [source, flat, version, seq_no]}, map: {field: (type, source path, ignore_above)}, aliases, seq}
NUM = {"long", "integer", "short", "byte", "double", "float", "half_float", "scaled_float"}
EPOCH = datetime(1970, 1, 1, tzinfo=timezone.utc)
SHARDS = {"total": 2, "successful": 1, "failed": 0}
ROOT = {"name": "es-stand-in", "cluster_name": "elasticsearch", "cluster_uuid": "stand-in-cluster",
        "version": {"number": "7.17.5", "build_flavor": "default", "build_type": "tar", "build_hash": "stand-in",
                    "build_date": "2022-06-23T00:00:00.000Z", "build_snapshot": False, "lucene_version": "8.11.1",
                    "minimum_wire_compatibility_version": "6.8.0", "minimum_index_compatibility_version": "6.0.0-beta1"},
        "tagline": "You Know, for Search"}

class EsError(Exception):
    def __init__(self, status, typ, reason, **extra):
        super().__init__(reason)
        self.status, self.typ, self.reason, self.extra = status, typ, reason, extra

    def info(self):
        return dict(type=self.typ, reason=self.reason, **self.extra)

    def body(self):
        return {"error": dict(root_cause=[self.info()], **self.info()), "status": self.status}

def bad(reason, typ="illegal_argument_exception"):
    return EsError(400, typ, reason)

def new_id():
    return base64.urlsafe_b64encode(os.urandom(15)).decode()

# ---- values: dates, keywords, tokens ----
DRE = re.compile(r"(\d{4})(?:-(\d\d)(?:-(\d\d)(?:T(\d\d)(?::(\d\d)(?::(\d\d)(?:[.,](\d{1,9}))?)?)?)?)?)?(Z|[+-]\d\d(?::?\d\d)?)?")

def zone(name):
    if not name or name.upper() in ("Z", "UTC"):
        return timezone.utc
    m = re.fullmatch(r"([+-])(\d\d):?(\d\d)?", name)
    if m:
        d = timedelta(hours=int(m[2]), minutes=int(m[3] or 0))
        return timezone(-d if m[1] == "-" else d)
    try:
        from zoneinfo import ZoneInfo
        return ZoneInfo(name)
    except Exception:
        raise bad(f"unknown time zone [{name}]")

def date_ms(v, tz=None, up=False):
    """Epoch milliseconds. Missing parts are filled with their least value, or their greatest
    (to the last millisecond) when up is set, as ES does for gt/lte bounds."""
    if isinstance(v, (int, float)) and not isinstance(v, bool):
        return int(v)
    s, m = str(v).strip(), DRE.fullmatch(str(v).strip())
    try:
        if m:
            y, mo, d, h, mi, sec, f, off = m.groups()
            y, mo = int(y), int(mo or (12 if up else 1))
            d = int(d) if d else ((datetime(y + mo // 12, mo % 12 + 1, 1) - timedelta(days=1)).day if up else 1)
            hh, mm, ss = (int(x) if x else (top if up else 0) for x, top in ((h, 23), (mi, 59), (sec, 59)))
            us = int(f[:6].ljust(6, "0")) if f else (999000 if up else 0)
            dt = datetime(y, mo, d, hh, mm, ss, us, tzinfo=zone(off or tz))
            return (dt - EPOCH) // timedelta(milliseconds=1)
        if re.fullmatch(r"-?\d+(\.\d+)?", s):
            return int(float(s))
    except ValueError:
        pass
    raise EsError(400, "parse_exception", f"failed to parse date field [{v}] with format [strict_date_optional_time||epoch_millis]")

def is_date(s):
    m = DRE.fullmatch(s)
    try:
        return bool(m and m[3] and date_ms(s) is not None)
    except EsError:
        return False

def kw(v):
    return ("true" if v else "false") if isinstance(v, bool) else v if isinstance(v, str) else json.dumps(v)

CJK = re.compile(r"[\u3040-\u30ff\u3400-\u4dbf\u4e00-\u9fff\uf900-\ufaff]")

def analyze(s):
    return re.findall(r"\w+(?:['.\u2019]\w+)*", CJK.sub(r" \g<0> ", s).lower())

def coerce(t, x, tz=None, up=False):
    """Typed value of x for a field of type t; raises on a value the type can't take."""
    if t == "object" or isinstance(x, dict):
        if t == "object" and isinstance(x, dict):
            return x
        raise ValueError(f"field of type [{t}] can't take [{json.dumps(x)[:60]}]")
    if t in NUM:
        if isinstance(x, bool):
            raise ValueError(f"can't parse [{x}] as a number")
        return float(x)
    if t == "date":
        return date_ms(x, tz, up)
    if t == "boolean":
        if x in (True, "true"):
            return True
        if x in (False, "false", ""):
            return False
        raise ValueError(f"can't parse boolean value [{x}], expected [true] or [false]")
    return kw(x)

def qval(t, v, tz=None, up=False):
    try:
        return coerce(t, v, tz, up)
    except ValueError as e:
        raise bad(f"failed to create query: {e}", "query_shard_exception")

# ---- indices ----
def check_name(name, what="index"):
    if name != name.lower() or name.startswith(("_", "-", "+")) or name in (".", "..") or \
            re.search(r'[\\/*?"<>| ,#:]', name) or len(name.encode()) > 255:
        raise EsError(400, f"invalid_{what}_name_exception", f"Invalid {what} name [{name}]", index=name)

def create_index(name):
    check_name(name)
    IDX[name] = {"docs": {}, "map": {}, "aliases": {}, "seq": -1}
    return name

def check_alias(a):
    check_name(a, "alias")
    if a in IDX:
        raise EsError(400, "invalid_alias_name_exception", f"Invalid alias name [{a}]: an index exists with the same name as the alias", index=a)

def resolve(expr):
    """Concrete index names for a comma list of index names and aliases."""
    out = []
    for part in expr.split(","):
        if part in IDX:
            out.append(part)
        else:
            al = [n for n in sorted(IDX) if part in IDX[n]["aliases"]]
            if not al:
                raise EsError(404, "index_not_found_exception", f"no such index [{part}]", index=part,
                              **{"resource.type": "index_or_alias", "resource.id": part})
            out += al
    return list(dict.fromkeys(out))

def write_target(name):
    if name in IDX:
        return name
    al = [n for n in IDX if name in IDX[n]["aliases"]]
    if len(al) > 1:
        raise bad(f"no write index is defined for alias [{name}]. The write index may be explicitly disabled using is_write_index=false or the alias points to multiple indices without one being designated as a write index")
    return al[0] if al else create_index(name)

def flatten(obj, pre="", out=None):
    out = {} if out is None else out

    def put(p, x):
        if isinstance(x, list):
            for y in x:
                put(p, y)
        elif isinstance(x, dict):
            out.setdefault(p, []).append(x)
            flatten(x, p + ".", out)
        elif x is not None:
            out.setdefault(p, []).append(x)
    for k, v in obj.items():
        put(pre + k, v)
    return out

def write(name, did, src):
    """Index one document; returns (status, result)."""
    n = write_target(name)
    ix = IDX[n]
    if not isinstance(src, dict):
        raise EsError(400, "mapper_parsing_exception", "failed to parse, document is not an object")
    did = did or new_id()
    old = ix["docs"].get(did)
    flat, new = flatten(src), {}
    for p, xs in flat.items():
        for x in xs:
            t = (ix["map"].get(p) or new.get(p) or (None,))[0]
            if t is None:
                t = "boolean" if isinstance(x, bool) else "long" if isinstance(x, int) else "float" if isinstance(x, float) \
                    else "object" if isinstance(x, dict) else "date" if is_date(x) else "text"
                new[p] = (t, p, None)
                if t == "text":
                    new[p + ".keyword"] = ("keyword", p, 256)
            try:
                coerce(t, x)
            except (ValueError, EsError) as e:
                raise EsError(400, "mapper_parsing_exception", f"failed to parse field [{p}] of type [{t}] in document with id '{did}': {getattr(e, 'reason', e)}")
    ix["map"].update(new)
    ix["seq"] += 1
    ver = old[2] + 1 if old else 1
    ix["docs"][did] = [src, flat, ver, ix["seq"]]
    return (200 if old else 201), {"_index": n, "_type": "_doc", "_id": did, "_version": ver, "result": "updated" if old else "created",
                                   "_shards": SHARDS, "_seq_no": ix["seq"], "_primary_term": 1}

def bulk(default, raw):
    if raw.strip() and not raw.endswith(b"\n"):
        raise bad("The bulk request must be terminated by a newline [\\n]")
    lines = [ln for ln in raw.decode("utf-8").split("\n") if ln.strip()]
    if not lines:
        raise EsError(400, "action_request_validation_exception", "Validation Failed: 1: no requests added;")
    t0, items, i = time.time(), [], 0
    while i < len(lines):
        act = json.loads(lines[i])
        i += 1
        (op, meta), = act.items() if isinstance(act, dict) and len(act) == 1 else [(None, None)]
        if op != "index":
            raise bad(f"Malformed action/metadata line [{i}], expected [index] (other actions are not served by this stand-in) but found [{op}]")
        if i >= len(lines):
            raise bad(f"The bulk request's action line [{i}] has no source line")
        src = json.loads(lines[i])
        i += 1
        name, did = meta.get("_index", default), meta.get("_id")
        try:
            st, res = write(name, None if did is None else str(did), src)
            items.append({op: dict(res, status=st)})
        except EsError as e:
            items.append({op: {"_index": name, "_type": "_doc", "_id": did, "status": e.status, "error": e.info()}})
    return {"took": int((time.time() - t0) * 1000), "errors": any("error" in next(iter(x.values())) for x in items), "items": items}

# ---- queries ----
def values(ix, rec, f):
    """(type, typed values) of field f of a stored document; text gives its tokens."""
    m = ix["map"].get(f)
    if not m or m[0] == "object":
        return None, []
    t, src, above = m
    vs = [coerce(t, x) for x in rec[1].get(src, []) if not isinstance(x, dict)]
    if above:
        vs = [v for v in vs if len(v) <= above]
    if t in NUM - {"double", "float", "half_float", "scaled_float"}:
        vs = [int(v) for v in vs]
    if t == "text":
        vs = [w for v in vs for w in analyze(v)]
    return t, vs

def wc_regex(p, ci):
    out, i = [], 0
    while i < len(p):
        if p[i] == "\\" and i + 1 < len(p):
            out.append(re.escape(p[i + 1]))
            i += 2
            continue
        out.append(".*" if p[i] == "*" else "." if p[i] == "?" else re.escape(p[i]))
        i += 1
    return re.compile("".join(out), re.S | (re.I if ci else 0))

OPS = {"gt": operator.gt, "gte": operator.ge, "lt": operator.lt, "lte": operator.le}

def compile_q(q):
    """Turns a query DSL object into a test(index, stored document) -> bool."""
    if not isinstance(q, dict) or len(q) != 1 or not isinstance(next(iter(q.values())), dict):
        raise bad("query malformed, expected one query object", "parsing_exception")
    (k, b), = q.items()
    if k == "match_all":
        return lambda ix, r: True
    if k == "bool":
        g = {n: [compile_q(c) for c in (b.get(n) if isinstance(b.get(n), list) else [b[n]] if b.get(n) else [])]
             for n in ("must", "filter", "should", "must_not")}
        msm = b.get("minimum_should_match")
        if isinstance(msm, str) and msm.endswith("%"):
            need = len(g["should"]) * int(msm[:-1]) // 100
        else:
            need = int(msm) if msm is not None else 0 if g["must"] or g["filter"] else 1 if g["should"] else 0
        return lambda ix, r: all(c(ix, r) for c in g["must"] + g["filter"]) and not any(c(ix, r) for c in g["must_not"]) \
            and sum(c(ix, r) for c in g["should"]) >= need
    if k not in ("term", "terms", "wildcard", "range"):
        raise bad(f"unknown query [{k}]", "parsing_exception")
    fs = [x for x in b if x not in ("boost", "_name")]
    if len(fs) != 1:
        raise bad(f"[{k}] query needs exactly one field", "parsing_exception")
    f, p = fs[0], b[fs[0]]
    d = p if isinstance(p, dict) else {}
    ci = d.get("case_insensitive", False)
    if k == "range":
        if d.get("format") or "from" in d or "to" in d:
            raise bad("range with format/from/to is not served by this stand-in", "parsing_exception")
        bounds = [(op, d[op]) for op in OPS if d.get(op) is not None]

        def test(ix, r):
            t, vs = values(ix, r, f)
            bs = [(OPS[op], qval(t, v, d.get("time_zone"), op in ("gt", "lte"))) for op, v in bounds] if t else []
            return any(all(fn(x, y) for fn, y in bs) for x in vs)
        return test
    if k == "terms":
        if not isinstance(p, list):
            raise bad("[terms] query takes a list of values here (lookup is not served)", "parsing_exception")
        return lambda ix, r: (lambda t, vs: bool(t) and bool(set(vs) & {qval(t, v) for v in p}))(*values(ix, r, f))
    v = d.get("value", d.get("wildcard") if k == "wildcard" else None) if d else p
    if v is None:
        raise bad(f"[{k}] query does not support null value", "parsing_exception")
    if k == "wildcard":
        rx = wc_regex(kw(v), ci)

        def test(ix, r):
            t, vs = values(ix, r, f)
            if t and t not in ("text", "keyword"):
                raise bad(f"Can only use wildcard queries on keyword and text fields - not on [{f}] which is of type [{t}]", "query_shard_exception")
            return any(rx.fullmatch(x) for x in vs)
        return test

    def test(ix, r):
        t, vs = values(ix, r, f)
        if not t:
            return False
        qv = qval(t, v)
        return any(x == qv or (ci and isinstance(x, str) and x.lower() == qv.lower()) for x in vs)
    return test

SEARCH_KEYS = {"query", "from", "size"}

def search(target, body, qs):
    t0, body = time.time(), body or {}
    names = resolve(target)
    extra = set(body) - SEARCH_KEYS
    if extra or "q" in qs:
        raise bad(f"search option(s) {sorted(extra) or ['q']} not served by this stand-in", "parsing_exception")
    test = compile_q(body.get("query", {"match_all": {}}))
    hits = [(n, did, rec) for n in names for did, rec in IDX[n]["docs"].items() if test(IDX[n], rec)]
    frm, size = int(qs.get("from", body.get("from", 0))), int(qs.get("size", body.get("size", 10)))
    if frm < 0 or size < 0:
        raise bad("[from] and [size] must not be negative")
    if frm + size > 10000:
        raise bad(f"Result window is too large, from + size must be less than or equal to: [10000] but was [{frm + size}].")
    return {"took": int((time.time() - t0) * 1000), "timed_out": False,
            "_shards": {"total": len(names), "successful": len(names), "skipped": 0, "failed": 0},
            "hits": {"total": {"value": min(len(hits), 10000), "relation": "gte" if len(hits) > 10000 else "eq"},
                     "max_score": 1.0 if hits else None,
                     "hits": [{"_index": n, "_type": "_doc", "_id": did, "_score": 1.0, "_source": rec[0]} for n, did, rec in hits[frm:frm + size]]}}

# ---- aliases ----
def alias_put(index_expr, names, body=None):
    if body:
        raise bad(f"alias options {sorted(body)} are not served by this stand-in")
    idxs = resolve(index_expr)
    for a in names:
        check_alias(a)
        for n in idxs:
            IDX[n]["aliases"][a] = {}
    return {"acknowledged": True}

def alias_get(name_expr):
    names = name_expr.split(",") if name_expr and name_expr not in ("_all", "*") else None
    out = {}
    for n in sorted(IDX):
        al = {a: v for a, v in IDX[n]["aliases"].items() if names is None or a in names}
        if al or names is None:
            out[n] = {"aliases": al}
    missing = [a for a in names or [] if not any(a in v["aliases"] for v in out.values())]
    if missing:
        return 404, dict({"error": f"alias [{','.join(missing)}] missing", "status": 404}, **out)
    return 200, out

# ---- routing ----
def route(m, s, raw, qs):
    n = len(s)
    if n == 0 and m == "GET":
        return 200, ROOT
    if n == 2 and s[1] == "_bulk" and m in ("POST", "PUT"):
        return 200, bulk(s[0], raw)
    if n == 2 and s[1] == "_search" and m in ("GET", "POST"):
        return 200, search(s[0], json.loads(raw) if raw.strip() else None, qs)
    if n == 3 and s[1] == "_alias" and m in ("PUT", "POST"):
        return 200, alias_put(s[0], s[2].split(","), json.loads(raw) if raw.strip() else None)
    if n <= 2 and s[0] == "_alias" and m == "GET":
        return alias_get(s[1] if n == 2 else None)
    return 400, {"error": f"no handler found for uri [/{'/'.join(s)}] and method [{m}]", "status": 400}

class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def serve(self):
        u = urlsplit(self.path)
        qs = {k: v[-1] for k, v in parse_qs(u.query, keep_blank_values=True).items()}
        try:
            raw = self.body()
            with LOCK:
                st, res = route(self.command, [unquote(x) for x in u.path.split("/") if x], raw, qs)
        except EsError as e:
            st, res = e.status, e.body()
        except (ValueError, KeyError, TypeError, AttributeError) as e:
            traceback.print_exc()
            st, res = 400, bad(f"request could not be read: {e!r}", "parsing_exception").body()
        data = json.dumps(res, ensure_ascii=False).encode()
        self.send_response(st)
        self.send_header("X-elastic-product", "Elasticsearch")
        self.send_header("Content-Type", "application/json; charset=UTF-8")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_PUT = do_POST = serve

if __name__ == "__main__":
    port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get("ES_STUB_PORT", 9200))
    srv = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    print(f"Elasticsearch 7 stand-in on http://127.0.0.1:{port}", flush=True)
    srv.serve_forever()

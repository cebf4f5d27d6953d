#!/usr/bin/env python3
"""Stand-in for the Baidu, AMap (Gaode) and Google map web APIs that
src/FrameWorkCore/Utility/BaiduApi.cs calls. Only the routes, parameters and reply fields that
BaiduApi uses are served. Answers are computed from places.json (WGS84 coordinates):
look-up by address, nearest place by haversine, WGS84/GCJ02/BD09 conversion, distances.
Baidu works in BD09, AMap in GCJ02, Google in WGS84 (as the data file).
Run: python3 server.py [port]   (or MAPAPI_PORT; default 8765, on 127.0.0.1)
"""
import json, math, os, re, sys
from http.server import ThreadingHTTPServer, BaseHTTPRequestHandler
from urllib.parse import urlsplit, parse_qs

PLACES = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'places.json'), encoding='utf-8'))
ROAD_FACTOR, SPEED = 1.3, 40 / 3.6  # route distance = haversine * 1.3; duration at a fixed 40 km/h

# --- coordinate systems (public formulas) ---
A, EE, XPI = 6378245.0, 0.00669342162296594323, math.pi * 3000.0 / 180.0

def out_of_china(lng, lat):
    return not (72.004 <= lng <= 137.8347 and 0.8293 <= lat <= 55.8271)

def _delta(lng, lat):
    x, y, p = lng - 105.0, lat - 35.0, math.pi
    c = (20 * math.sin(6 * x * p) + 20 * math.sin(2 * x * p)) * 2 / 3
    dlat = -100 + 2 * x + 3 * y + 0.2 * y * y + 0.1 * x * y + 0.2 * math.sqrt(abs(x)) + c \
        + (20 * math.sin(y * p) + 40 * math.sin(y / 3 * p)) * 2 / 3 + (160 * math.sin(y / 12 * p) + 320 * math.sin(y * p / 30)) * 2 / 3
    dlng = 300 + x + 2 * y + 0.1 * x * x + 0.1 * x * y + 0.1 * math.sqrt(abs(x)) + c \
        + (20 * math.sin(x * p) + 40 * math.sin(x / 3 * p)) * 2 / 3 + (150 * math.sin(x / 12 * p) + 300 * math.sin(x / 30 * p)) * 2 / 3
    r = lat / 180 * p
    m = 1 - EE * math.sin(r) ** 2
    return dlng * 180 / (A / math.sqrt(m) * math.cos(r) * p), dlat * 180 / (A * (1 - EE) / (m * math.sqrt(m)) * p)

def wgs2gcj(lng, lat):
    if out_of_china(lng, lat): return lng, lat
    d = _delta(lng, lat)
    return lng + d[0], lat + d[1]

def gcj2wgs(lng, lat):  # inverse by iteration
    w = (lng, lat)
    for _ in range(5):
        g = wgs2gcj(*w)
        w = (w[0] - (g[0] - lng), w[1] - (g[1] - lat))
    return w

def gcj2bd(lng, lat):
    z = math.hypot(lng, lat) + 0.00002 * math.sin(lat * XPI)
    t = math.atan2(lat, lng) + 0.000003 * math.cos(lng * XPI)
    return z * math.cos(t) + 0.0065, z * math.sin(t) + 0.006

def bd2gcj(lng, lat):
    x, y = lng - 0.0065, lat - 0.006
    z = math.hypot(x, y) - 0.00002 * math.sin(y * XPI)
    t = math.atan2(y, x) - 0.000003 * math.cos(x * XPI)
    return z * math.cos(t), z * math.sin(t)

CHAIN, UP, DOWN = [1, 3, 5], [wgs2gcj, gcj2bd], [gcj2wgs, bd2gcj]  # Baidu geoconv codes: 1 WGS84, 3 GCJ02, 5 BD09ll

def convert(pt, frm, to):
    i, j = CHAIN.index(frm), CHAIN.index(to)
    while i < j: pt = UP[i](*pt); i += 1
    while i > j: pt = DOWN[i - 1](*pt); i -= 1
    return pt

def haversine(a, b):  # (lng, lat) in WGS84 -> metres
    f1, f2 = math.radians(a[1]), math.radians(b[1])
    h = math.sin((f2 - f1) / 2) ** 2 + math.cos(f1) * math.cos(f2) * math.sin(math.radians(b[0] - a[0]) / 2) ** 2
    return 2 * 6371008.8 * math.asin(math.sqrt(h))

# --- data look-ups ---
def norm(s):
    return re.sub(r'[\s,，]+', '', s or '').lower()

def find(query, city=''):
    """Best place for an address: (place, level) with level 'addr', 'district' or 'city'; (None, None)."""
    q, c, best = norm(query), norm(city), None
    for p in PLACES:
        exact = any(f in q or q in f for f in (norm(p['address']), norm(p['name'])))
        area = [k for k in ('district', 'city', 'province') if norm(p[k]) in q]
        in_city = bool(c) and (c in norm(p['city']) or norm(p['city']) in c)
        score = (exact, in_city, sum(len(norm(p[k])) for k in ('province', 'city', 'district', 'street', 'address', 'name') if norm(p[k]) in q))
        if q and (exact or area) and (best is None or score > best[0]):
            best = (score, p, 'addr' if exact else ('district' if 'district' in area else 'city'))
    return (best[1], best[2]) if best else (None, None)

def nearest(wgs):
    p = min(PLACES, key=lambda p: haversine(wgs, (p['lng'], p['lat'])))
    return p, haversine(wgs, (p['lng'], p['lat']))

def number(p):
    return p['address'].replace(p['street'], '').strip()

def full_address(p):
    return p['province'] + (p['city'] if p['city'] != p['province'] else '') + p['district'] + p['address']

def point(s, latfirst=True):  # "a,b" -> (lng, lat) or None
    m = re.fullmatch(r'\s*(-?\d+(?:\.\d+)?)\s*,\s*(-?\d+(?:\.\d+)?)\s*', s or '')
    if not m: return None
    a, b = float(m.group(1)), float(m.group(2))
    return (b, a) if latfirst else (a, b)

def route(a, b):  # WGS84 points -> (metres, seconds)
    d = haversine(a, b) * ROAD_FACTOR
    return round(d), round(d / SPEED)

def r6(pt):
    return round(pt[0], 6), round(pt[1], 6)

# --- Baidu ---
def baidu_wrap(q, obj):
    s = json.dumps(obj, ensure_ascii=False)
    cb = q.get('callback')
    return '%s&&%s(%s)' % (cb, cb, s) if cb else s

def baidu_geocode(q):
    if not q.get('ak'): return baidu_wrap(q, {'status': 101, 'message': 'AK参数不存在'})
    if not q.get('address'): return baidu_wrap(q, {'status': 2, 'message': 'Parameter Invalid'})
    p, lvl = find(q['address'], q.get('city', ''))
    if not p: return baidu_wrap(q, {'status': 1, 'msg': 'Internal Service Error:无相关结果', 'results': []})
    lng, lat = r6(convert((p['lng'], p['lat']), 1, 5))
    return baidu_wrap(q, {'status': 0, 'result': {'location': {'lng': lng, 'lat': lat}, 'precise': int(lvl == 'addr'),
                          'confidence': {'addr': 80, 'district': 20, 'city': 12}[lvl], 'comprehension': 100,
                          'level': {'addr': '门址', 'district': '区县', 'city': '城市'}[lvl]}})

def baidu_reverse(q):
    if not q.get('ak'): return baidu_wrap(q, {'status': 101, 'message': 'AK参数不存在'})
    bd = point(q.get('location'))
    if not bd: return baidu_wrap(q, {'status': 2, 'message': 'Parameter Invalid'})
    p, d = nearest(convert(bd, 5, 1))
    return baidu_wrap(q, {'status': 0, 'result': {
        'location': {'lng': bd[0], 'lat': bd[1]}, 'formatted_address': full_address(p), 'business': '',
        'addressComponent': {'country': p['country'], 'country_code': 0 if p['country'] == '中国' else -1,
                             'province': p['province'], 'city': p['city'], 'district': p['district'], 'town': '', 'town_code': '',
                             'street': p['street'], 'street_number': number(p), 'direction': '附近', 'distance': str(round(d))},
        'pois': [], 'roads': [], 'poiRegions': [], 'sematic_description': '%s附近%d米' % (p['name'], round(d))}})

def baidu_geoconv(q):
    if not q.get('ak'): return json.dumps({'status': 101, 'message': 'AK参数不存在'})
    frm, to = q.get('from', '1'), q.get('to', '5')
    if frm not in ('1', '3', '5'): return json.dumps({'status': 21, 'message': 'from非法'})
    if to not in ('3', '5'): return json.dumps({'status': 22, 'message': 'to非法'})
    pts = [point(c, False) for c in (q.get('coords') or '').split(';')]
    if None in pts: return json.dumps({'status': 24, 'message': 'coords格式非法'})
    if len(pts) > 100: return json.dumps({'status': 25, 'message': 'coords个数非法'})
    return json.dumps({'status': 0, 'result': [dict(zip('xy', convert(p, int(frm), int(to)))) for p in pts]})

def text_cn(m, s):
    h, mi = divmod(max(1, round(s / 60)), 60)
    return ('%.1f公里' % (m / 1000) if m >= 1000 else '%d米' % m), ('%d小时%d分钟' % (h, mi) if h else '%d分钟' % mi)

def baidu_routematrix(q):
    if not q.get('ak'): return json.dumps({'status': 101, 'message': 'AK参数不存在'}, ensure_ascii=False)
    os_ = [point(s) for s in (q.get('origins') or '').split('|')]
    ds = [point(s) for s in (q.get('destinations') or '').split('|')]
    if None in os_ or None in ds or len(os_) * len(ds) > 50:
        return json.dumps({'status': 2, 'message': '参数错误'}, ensure_ascii=False)
    res = []
    for o in os_:
        for d in ds:
            m, s = route(convert(o, 5, 1), convert(d, 5, 1))
            t = text_cn(m, s)
            res.append({'distance': {'text': t[0], 'value': m}, 'duration': {'text': t[1], 'value': s}})
    return json.dumps({'status': 0, 'result': res, 'message': '成功'}, ensure_ascii=False)

# --- AMap (status "1" = success; strings everywhere) ---
def amap_err(info, code):
    return json.dumps({'status': '0', 'info': info, 'infocode': code})

def amap_geo(q):
    if not q.get('key'): return amap_err('INVALID_USER_KEY', '10001')
    if not q.get('address'): return amap_err('MISSING_REQUIRED_PARAMS', '20001')
    p, lvl = find(q['address'], q.get('city', ''))
    ok = {'status': '1', 'info': 'OK', 'infocode': '10000', 'count': '0', 'geocodes': []}
    if p:
        ok['count'] = '1'
        ok['geocodes'] = [{'formatted_address': full_address(p), 'country': p['country'], 'province': p['province'], 'city': p['city'],
                           'district': p['district'], 'street': p['street'], 'number': number(p),
                           'location': '%s,%s' % r6(convert((p['lng'], p['lat']), 1, 3)),
                           'level': {'addr': '门牌号', 'district': '区县', 'city': '市'}[lvl]}]
    return json.dumps(ok, ensure_ascii=False)

def amap_regeo(q):
    if not q.get('key'): return amap_err('INVALID_USER_KEY', '10001')
    g = point(q.get('location'), False)
    if not g: return amap_err('INVALID_PARAMS', '20000')
    p, d = nearest(gcj2wgs(*g))
    return json.dumps({'status': '1', 'info': 'OK', 'infocode': '10000', 'regeocode': {
        'formatted_address': full_address(p),
        'addressComponent': {'country': p['country'], 'province': p['province'],
                             'city': [] if p['city'] == p['province'] else p['city'],  # municipalities: empty array
                             'district': p['district'],
                             'streetNumber': {'street': p['street'], 'number': number(p),
                                              'location': '%s,%s' % r6(convert((p['lng'], p['lat']), 1, 3)), 'distance': str(round(d))}}}},
        ensure_ascii=False)

def amap_driving(q):
    if not q.get('key'): return amap_err('INVALID_USER_KEY', '10001')
    o, d = point(q.get('origin'), False), point(q.get('destination'), False)  # one point each
    if not o or not d: return amap_err('INVALID_PARAMS', '20000')
    m, s = route(gcj2wgs(*o), gcj2wgs(*d))
    path = {'distance': str(m), 'restriction': '0'}
    if 'cost' in (q.get('show_fields') or '').split(','): path['cost'] = {'duration': str(s)}
    return json.dumps({'status': '1', 'info': 'OK', 'infocode': '10000', 'count': '1',
                       'route': {'origin': q['origin'], 'destination': q['destination'], 'paths': [path]}})

# --- Google ---
def g_result(p, lvl='addr'):
    comps = [(number(p), ['street_number']), (p['street'], ['route']), (p['district'], ['political', 'sublocality', 'sublocality_level_1']),
             (p['city'], ['locality', 'political']), (p['province'], ['administrative_area_level_1', 'political']),
             ('China' if p['country'] == '中国' else p['country'], ['country', 'political'])]
    comps = comps[{'addr': 0, 'district': 2, 'city': 3}[lvl]:]  # a district/city match gives a coarser result
    fa = ', '.join(([p['address']] if lvl == 'addr' else []) + [n for n, t in comps if t[0] not in ('street_number', 'route') and ('administrative_area_level_1' not in t or n != p['city'])])
    return {'address_components': [{'long_name': n, 'short_name': n, 'types': t} for n, t in comps], 'formatted_address': fa,
            'geometry': {'location': {'lat': p['lat'], 'lng': p['lng']}, 'location_type': 'ROOFTOP' if lvl == 'addr' else 'APPROXIMATE'},
            'types': ['street_address'] if lvl == 'addr' else comps[0][1]}

DENIED = {'error_message': 'You must use an API key to authenticate each request to Google Maps Platform APIs.', 'status': 'REQUEST_DENIED'}

def google_geocode(q):
    if not q.get('key'): return json.dumps(dict(DENIED, results=[]))
    if q.get('latlng'):
        w = point(q['latlng'])
        if not w: return json.dumps({'results': [], 'status': 'INVALID_REQUEST'})
        p = nearest(w)[0]
    elif q.get('address'):
        p, lvl = find(q['address'])
    else:
        return json.dumps({'results': [], 'status': 'INVALID_REQUEST'})
    return json.dumps({'results': [g_result(p, lvl if q.get('address') else 'addr')] if p else [], 'status': 'OK' if p else 'ZERO_RESULTS'}, ensure_ascii=False)

def google_locate(s):  # "lat,lng" or an address -> (WGS84 point, address) or None
    w = point(s)
    p = nearest(w)[0] if w else find(s)[0]
    return None if p is None else (w or (p['lng'], p['lat']), g_result(p)['formatted_address'])

def google_matrix(q):  # 'avoid' is accepted and ignored
    if not q.get('key'): return json.dumps(DENIED)
    if not q.get('origins') or not q.get('destinations'): return json.dumps({'status': 'INVALID_REQUEST'})
    os_ = [google_locate(s) for s in q['origins'].split('|')]
    ds = [google_locate(s) for s in q['destinations'].split('|')]
    rows = []
    for o in os_:
        els = []
        for d in ds:
            if not o or not d:
                els.append({'status': 'NOT_FOUND'}); continue
            m, s = route(o[0], d[0])
            mins = max(1, round(s / 60))
            dur = ('%d hour%s %d mins' % (mins // 60, 's' if mins >= 120 else '', mins % 60)) if mins >= 60 else '%d min%s' % (mins, 's' if mins > 1 else '')
            els.append({'status': 'OK', 'distance': {'text': '%.1f km' % (m / 1000) if m >= 1000 else '%d m' % m, 'value': m},
                        'duration': {'text': dur, 'value': s}})
        rows.append({'elements': els})
    return json.dumps({'destination_addresses': [d[1] if d else '' for d in ds], 'origin_addresses': [o[1] if o else '' for o in os_],
                       'rows': rows, 'status': 'OK'}, ensure_ascii=False)

ROUTES = {'/geocoding/v3': baidu_geocode, '/reverse_geocoding/v3': baidu_reverse, '/geoconv/v1': baidu_geoconv,
          '/routematrix/v2/driving': baidu_routematrix, '/v3/geocode/geo': amap_geo, '/v3/geocode/regeo': amap_regeo,
          '/v5/direction/driving': amap_driving, '/maps/api/geocode/json': google_geocode, '/maps/api/distancematrix/json': google_matrix}

class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        u = urlsplit(self.path)
        fn = ROUTES.get(u.path.rstrip('/'))
        body, code = (fn({k: v[0] for k, v in parse_qs(u.query, keep_blank_values=True).items()}), 200) if fn else ('{"error":"not found"}', 404)
        data = body.encode('utf-8')
        self.send_response(code)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

if __name__ == '__main__':
    port = int(sys.argv[1] if len(sys.argv) > 1 else os.environ.get('MAPAPI_PORT', 8765))
    ThreadingHTTPServer(('127.0.0.1', port), Handler).serve_forever()

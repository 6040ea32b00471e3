#!/usr/bin/python3
"""Writes the placeholder art under this folder as MonoGame DesktopGL .xnb files.

Textures are one flat, opaque colour each; fonts are DejaVu Sans glyphs for printable ASCII;
effects are sprite pixel shaders (GLSL in MonoGame's MGFX format) declaring the parameters the
game sets; curves are plain ramps; sounds are short silence. Needs Pillow, DejaVu and oggenc
(Debian: python3-pil, fonts-dejavu-core, vorbis-tools). Run it from anywhere.
"""
import hashlib, os, struct, subprocess, sys, tempfile
from PIL import Image, ImageDraw, ImageFont

ROOT = os.path.dirname(os.path.abspath(__file__))
FONT_FILE = "/usr/share/fonts/truetype/dejavu/DejaVuSans.ttf"


def v7(n):
    out = b""
    while True:
        b = n & 0x7F
        n >>= 7
        if n:
            out += bytes([b | 0x80])
        else:
            return out + bytes([b])


def s(text):
    data = text.encode("utf-8")
    return v7(len(data)) + data


def xnb(path, readers, body):
    payload = v7(len(readers)) + b"".join(s(r) + struct.pack("<i", 0) for r in readers) + v7(0) + v7(1) + body
    data = b"XNBd" + bytes([5, 0]) + struct.pack("<i", 10 + len(payload)) + payload
    full = os.path.join(ROOT, path + ".xnb")
    os.makedirs(os.path.dirname(full), exist_ok=True)
    with open(full, "wb") as f:
        f.write(data)


CR = "Microsoft.Xna.Framework.Content."


def texture_body(width, height, rgba):
    return struct.pack("<iiiii", 0, width, height, 1, width * height * 4) + rgba


def flat_colour(name):
    h = hashlib.md5(name.encode()).digest()
    return bytes([60 + h[0] % 120, 60 + h[1] % 120, 60 + h[2] % 120, 255])


def texture(name, width, height, colour=None):
    colour = colour or flat_colour(name)
    xnb(name, [CR + "Texture2DReader"], texture_body(width, height, colour * (width * height)))


def font(name, size, pad=0):
    """pad widens every glyph's advance, for the fonts whose users set a negative Spacing."""
    face = ImageFont.truetype(FONT_FILE, size)
    ascent, descent = face.getmetrics()
    line = ascent + descent
    chars = [chr(c) for c in range(32, 127)]
    glyphs = []
    for ch in chars:
        left, top, right, bottom = face.getbbox(ch)
        w, h = max(1, right - left), max(1, bottom - top)
        img = Image.new("L", (w, h), 0)
        ImageDraw.Draw(img).text((-left, -top), ch, font=face, fill=255)
        glyphs.append((ch, img, left, top, int(round(face.getlength(ch)))))
    sheet_w = 512
    x = y = row = 0
    places = []
    for _, img, *_ in glyphs:
        if x + img.width + 1 > sheet_w:
            x, y, row = 0, y + row + 1, 0
        places.append((x, y))
        x += img.width + 1
        row = max(row, img.height)
    sheet_h = y + row + 1
    sheet = Image.new("L", (sheet_w, sheet_h), 0)
    for (ch, img, *_), (px, py) in zip(glyphs, places):
        sheet.paste(img, (px, py))
    alpha = sheet.tobytes()
    rgba = b"".join(bytes([a, a, a, a]) for a in alpha)
    rect = lambda r: struct.pack("<iiii", *r)
    body = v7(2) + texture_body(sheet_w, sheet_h, rgba)
    body += v7(3) + struct.pack("<i", len(glyphs)) + b"".join(
        rect((px, py, img.width, img.height)) for (_, img, *_), (px, py) in zip(glyphs, places))
    body += v7(3) + struct.pack("<i", len(glyphs)) + b"".join(
        rect((left, top, img.width, line)) for (_, img, left, top, _) in glyphs)
    body += v7(5) + struct.pack("<i", len(glyphs)) + b"".join(ch.encode() for ch, *_ in glyphs)
    body += struct.pack("<i", line) + struct.pack("<f", 0)
    body += v7(7) + struct.pack("<i", len(glyphs)) + b"".join(
        struct.pack("<fff", 0, advance, pad) for (*_, advance) in glyphs)
    body += b"\x01" + b"?"
    xnb(name, [CR + "SpriteFontReader", CR + "Texture2DReader",
               CR + "ListReader`1[[Microsoft.Xna.Framework.Rectangle, MonoGame.Framework]]", CR + "RectangleReader",
               CR + "ListReader`1[[System.Char, System.Private.CoreLib]]", CR + "CharReader",
               CR + "ListReader`1[[Microsoft.Xna.Framework.Vector3, MonoGame.Framework]]", CR + "Vector3Reader"],
        body)


PS_HEAD = """#ifdef GL_ES
precision mediump float;
precision mediump int;
#endif

uniform vec4 ps_uniforms_vec4[%d];
uniform sampler2D ps_s0;
varying vec4 vFrontColor;
varying vec4 vTexCoord0;
"""


def effect(name, params, glsl):
    """params: list of (name, class, rows, cols); class 0 scalar, 1 vector, each in its own register.
    A Texture2D parameter named Texture is added for the sprite sampler."""
    n = len(params)
    body = struct.pack("<i", 1)  # constant buffers
    body += s("ps_uniforms_vec4") + struct.pack("<h", max(1, n) * 16) + struct.pack("<i", n)
    body += b"".join(struct.pack("<iH", i, i * 16) for i in range(n))
    source = (PS_HEAD % max(1, n) + glsl).encode("ascii")
    body += struct.pack("<i", 1)  # shaders
    body += b"\x00" + struct.pack("<i", len(source)) + source
    body += bytes([1]) + bytes([0, 0, 0]) + b"\x00" + s("ps_s0") + bytes([n])  # sampler -> Texture
    body += bytes([1, 0])  # one cbuffer, index 0
    body += bytes([0])  # attributes
    body += struct.pack("<i", n + 1)
    for pname, pclass, rows, cols in params:
        body += bytes([pclass, 3]) + s(pname) + s("") + struct.pack("<i", 0) + bytes([rows, cols])
        body += struct.pack("<ii", 0, 0) + struct.pack("<%df" % (rows * cols), *([0.0] * (rows * cols)))
    body += bytes([3, 7]) + s("Texture") + s("") + struct.pack("<i", 0) + bytes([0, 0]) + struct.pack("<ii", 0, 0)
    body += struct.pack("<i", 1) + s("Technique1") + struct.pack("<ii", 0, 1)
    body += s("Pass1") + struct.pack("<i", 0) + struct.pack("<ii", -1, 0) + b"\x00\x00\x00"
    h = 2166136261
    for byte in body:
        h = ((h ^ byte) * 16777619) & 0xFFFFFFFF
    mgfx = b"MGFX" + bytes([10, 0]) + struct.pack("<I", h) + body + b"MGFX"
    xnb(name, ["Microsoft.Xna.Framework.Content.EffectReader, MonoGame.Framework"],
        struct.pack("<i", len(mgfx)) + mgfx)


def curve(name, keys):
    body = struct.pack("<iii", 0, 0, len(keys))
    slope = keys[-1][1] - keys[0][1]  # two-key ramps: the tangents of a straight line
    for p, v in keys:
        body += struct.pack("<ffffi", p, v, slope, slope, 0)
    xnb(name, [CR + "CurveReader"], body)


def silence(name, ms=100, rate=22050):
    samples = rate * ms // 1000
    fmt = struct.pack("<HHIIHHH", 1, 1, rate, rate * 2, 2, 16, 0)
    body = struct.pack("<i", len(fmt)) + fmt + struct.pack("<i", samples * 2) + b"\0\0" * samples
    body += struct.pack("<iii", 0, 0, ms)
    xnb(name, [CR + "SoundEffectReader"], body)


def song(name, ms=1000, rate=22050):
    folder = os.path.join(ROOT, os.path.dirname(name))
    os.makedirs(folder, exist_ok=True)
    ogg = os.path.basename(name) + ".ogg"
    samples = rate * ms // 1000
    with tempfile.NamedTemporaryFile(suffix=".wav") as wav:
        wav.write(b"RIFF" + struct.pack("<I", 36 + samples * 2) + b"WAVEfmt " +
                  struct.pack("<IHHIIHH", 16, 1, 1, rate, rate * 2, 2, 16) + b"data" +
                  struct.pack("<I", samples * 2) + b"\0\0" * samples)
        wav.flush()
        subprocess.run(["oggenc", "-Q", "-q", "0", "-o", os.path.join(folder, ogg), wav.name], check=True)
    xnb(name, [CR + "SongReader", CR + "Int32Reader"], s(ogg) + v7(2) + struct.pack("<i", ms))


WHITE = b"\xff\xff\xff\xff"

TEXTURES = {
    "Textures/blank": (8, 8, WHITE), "Textures/misc/whitePixel": (1, 1, WHITE),
    "Textures/save": (64, 64), "Textures/saveShadow": (64, 64),
    "Textures/Menus/gamelogo": (512, 160), "Textures/botwar": (400, 80),
    "Textures/HUD/blood": (1280, 720), "Textures/HUD/blackBar1": (1280, 80), "Textures/HUD/blackBar2": (1280, 80),
    "Textures/misc/PieEffect": (32, 32), "Textures/misc/circle": (32, 32),
    "particles/texture1": (128, 128, WHITE),
    "Textures/Entity/flagPole": (12, 130), "Textures/Entity/redflag": (474, 287),
    "Textures/Entity/greenflag": (480, 315), "Textures/Entity/flagBase": (96, 16), "Textures/Entity/pack": (84, 50),
    "Textures/Scope": (300, 300), "Textures/Skeletons/grenade": (16, 16), "Textures/redDot": (6, 6, b"\xff\x20\x20\xff"),
    "Textures/Menus/menuBackdrop": (1280, 720), "Textures/Menus/editIcon": (32, 32),
    "Textures/Menus/greenDestroyer": (256, 256),
    "Textures/Menus/team": (256, 256), "Textures/Menus/sidepanel": (360, 720),
}
for team in ("red", "green"):
    for kind in ("grunt", "striker", "destroyer"):
        TEXTURES["Textures/Skeletons/%s_%s" % (team, kind)] = (256, 256)

# name: (size, pad); MenuFont1's users set Spacing -20 and bank27's -10
FONTS = {"Fonts/MenuFont1": (32, 20), "Fonts/MenuFont72": (72, 0), "Fonts/bank20": (20, 0), "Fonts/bank27": (27, 10),
         "Fonts/bank32": (32, 0), "Fonts/tre23": (23, 0), "Fonts/tre32": (32, 0), "Fonts/diagnosticFont": (14, 0),
         "Textures/HUD/xboxControllerSpriteFont": (28, 0)}


def data_textures():
    """Textures that the data files name: prefab sheets, map textures."""
    import xml.etree.ElementTree as ET
    prefabs = ET.parse(os.path.join(ROOT, "Data", "prefabs.xml")).getroot()
    sizes = {}
    for p in prefabs:
        right = int(p.get("x", 0)) + int(p.get("w"))
        bottom = int(p.get("y", 0)) + int(p.get("h"))
        if p.get("animated") == "true":
            right = int(p.get("x", 0)) + int(p.get("w")) * int(p.get("framesPerRow", 1))
            rows = -(-int(p.get("frames", 1)) // int(p.get("framesPerRow", 1)))
            bottom = int(p.get("y", 0)) + int(p.get("h")) * rows
        w, h = sizes.get(p.get("texture"), (1, 1))
        sizes[p.get("texture")] = (max(w, right), max(h, bottom))
    maps = os.path.join(ROOT, "Maps")
    for f in os.listdir(maps):
        for body in ET.parse(os.path.join(maps, f)).getroot().iter("body"):
            if body.get("texture"):
                sizes.setdefault(body.get("texture"), (64, 64))
    return sizes


def main():
    for name, spec in TEXTURES.items():
        texture(name, *spec)
    for name, (w, h) in data_textures().items():
        texture(name, w, h)
    for name, (size, pad) in FONTS.items():
        font(name, size, pad)
    effect("Shaders/Cinema", [("Color", 0, 1, 1), ("Monochrome", 0, 1, 1), ("Brightness", 0, 1, 1),
                              ("Contrast", 0, 1, 1), ("time", 0, 1, 1), ("ViewSize", 1, 1, 2)], """
void main()
{
    vec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
    float grey = dot(c.rgb, vec3(0.3, 0.59, 0.11));
    c.rgb = c.rgb * ps_uniforms_vec4[1].x + vec3(grey) * ps_uniforms_vec4[0].x;
    c.rgb = (c.rgb - 0.5) * ps_uniforms_vec4[3].x + 0.5 + ps_uniforms_vec4[2].x;
    gl_FragColor = c;
}
""")
    effect("Shaders/desaturate", [], """
void main()
{
    gl_FragColor = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor;
}
""")
    effect("effects/pie", [("g_color", 1, 1, 4), ("g_fTimer01", 0, 1, 1)], """
void main()
{
    vec2 d = vTexCoord0.xy - vec2(0.5);
    float turn = atan(d.x, -d.y) / 6.2831853 + 0.5;
    vec4 c = texture2D(ps_s0, vTexCoord0.xy) * vFrontColor * ps_uniforms_vec4[0];
    gl_FragColor = turn <= ps_uniforms_vec4[1].x ? c : vec4(0.0);
}
""")
    curve("Xml/Curve-Desat", [(0.0, 100.0), (100.0, 0.0)])
    curve("Audio/Data/Falloff", [(0.0, 1.0), (1.0, 0.0)])
    silence("Audio/Sounds/silence")
    song("Music/theme")


if __name__ == "__main__":
    main()

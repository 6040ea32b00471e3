#!/usr/bin/env python3
"""Writes the game's data files under this folder in their plainest working form: decal and
prop prefabs, bot names, the three maps, the soldier skeletons, the animations, the particle
effects and the audio categories and cues. The formats are the ones Loader, xml, ParticleEffect
and AudioEngine2D read. Run it from anywhere; make_art.py then writes the textures they name."""
import math, os

ROOT = os.path.dirname(os.path.abspath(__file__))


def write(path, text):
    full = os.path.join(ROOT, path)
    os.makedirs(os.path.dirname(full), exist_ok=True)
    with open(full, "w", newline="\n") as f:
        f.write(text)


# ---------------------------------------------------------------- prefabs and bot names
DECALS = {}
for i in range(1, 8): DECALS["Blood%d" % i] = (64, 64)
DECALS["Char"] = (128, 64)
for i in range(1, 6): DECALS["Bullethole_wood%d" % i] = (16, 16)
for i in range(1, 5): DECALS["Bullethole_Concrete%d" % i] = (16, 16)
for i in range(1, 4): DECALS["Bullethole_Metal%d" % i] = (16, 16)
for i in range(1, 4): DECALS["MuzzleFlash%d" % i] = (64, 32)
DECALS.update({"crossHair": (32, 32), "Tracer": (64, 4), "Tracer_effect": (64, 8), "point1": (8, 8),
               "grenade": (24, 24), "round": (24, 24), "health": (24, 24), "greenBaseIcon": (32, 32),
               "redBaseIcon": (32, 32), "greenFlagCarrier": (32, 32), "redFlagCarrier": (32, 32),
               "ctf_dropped_red": (32, 32), "ctf_dropped_green": (32, 32), "ctf_arrow": (32, 32),
               "redLogoSmall": (48, 48), "greenLogoSmall": (48, 48), "skull": (32, 32), "redLogo": (128, 128),
               "greenLogo": (128, 128), "latency": (40, 20), "flar1": (64, 64), "spawnCharBackdrop": (300, 400),
               "star2": (32, 32), "endResultsBack": (64, 480), "menu": (400, 500), "ready": (32, 32),
               "speaker": (64, 32), "redX": (32, 32), "selectionBar1": (400, 40), "controls": (800, 450),
               "listbox": (500, 400), "overscan_arrow": (64, 64), "sky": (1280, 720), "hills": (1024, 256)})
for kind in ("striker", "grunt", "destroyer"):
    for team in ("red", "green"):
        DECALS["char_%s_%s" % (kind, team)] = (200, 300)
for i in range(6): DECALS["r%dx30" % i] = (30, 30)

lines = ['<prefabs>']
for name, (w, h) in DECALS.items():
    lines.append('  <prefab name="%s" texture="Textures/Decals/%s" x="0" y="0" w="%d" h="%d"/>' % (name, name, w, h))
lines.append('  <prefab name="crate" texture="Textures/Props/crate" x="0" y="0" w="64" h="64" collision="Wall" material="Wood">')
for x, y in ((-32, -32), (32, -32), (32, 32), (-32, 32)):
    lines.append('    <v x="%d" y="%d"/>' % (x, y))
lines.append('  </prefab>')
lines.append('  <prefab name="barrel" texture="Textures/Props/barrel" x="0" y="0" w="40" h="56"/>')
lines.append('  <prefab name="lamp" texture="Textures/Props/lamp" x="0" y="0" w="32" h="64" animated="true" frames="4" framesPerRow="4" fps="6"/>')
lines.append('</prefabs>')
write("Data/prefabs.xml", "\n".join(lines) + "\n")

BOTS = {"easy": ["Rookie", "Private Pyle", "Sandbag", "Slowpoke", "Greenhorn", "Tenderfoot", "Cadet", "Plebe"],
        "medium": ["Corporal Hicks", "Sergeant Rock", "Viper", "Hawk", "Maverick", "Ranger", "Gunny", "Breaker"],
        "hard": ["Reaper", "Ghost", "Havoc", "Warlord", "Nemesis", "Sentinel", "Juggernaut", "Phantom"]}
write("Data/botnames.xml", "<botnames>\n" + "".join(
    '  <bot skill="%s" name="%s"/>\n' % (skill, name) for skill, names in BOTS.items() for name in names) + "</botnames>\n")

# ---------------------------------------------------------------- maps
GROUND = "Ground, Terrain, Cat12"
PLATFORM = "Cat7, Cat12, Cat13"


def box(x0, y0, x1, y1):
    # wound like the game's polygons (positive signed area): top-left, top-right, bottom-right, bottom-left
    return [(x0, y0), (x1, y0), (x1, y1), (x0, y1)]


def body(verts, type_=None, material=None, oneway=False, texture=None, layer="mid"):
    attrs = ""
    if type_: attrs += ' type="%s"' % type_
    if material: attrs += ' material="%s"' % material
    if oneway: attrs += ' oneway="true"'
    if texture: attrs += ' texture="%s" layer="%s"' % (texture, layer)
    return "  <body%s>\n%s  </body>\n" % (attrs, "".join('    <v x="%d" y="%d"/>\n' % v for v in verts))


HILL, HILL_BASE, HILL_TOP = 230, 600, 60  # the middle hill: height, half-widths at the floor and on top
DOOR = 560  # the wall hanging over each base's doorway stands this far from its side


def make_map(name, width, floor, materials, background_y):
    """A floor between two walls. A hill in the middle, with a glass block on its peak, hides each
    half from the other, and a wall hangs over each base's doorway. Inside each base a ladder
    leads to a one-way platform over the flag, with a nook behind it, and a crate stands on the
    floor in front of each doorway. Every edge across a crate, the glass or a ladder's foot is a
    jump edge, and no waypoint lies inside a body."""
    mid = width // 2
    top = floor - HILL

    def ground(x):  # the surface a soldier stands on at x
        d = abs(x - mid)
        return top if d <= HILL_TOP else floor if d >= HILL_BASE else top + HILL * (d - HILL_TOP) / (HILL_BASE - HILL_TOP)

    def mirror(x):
        return width - x

    crates = (mid - HILL_BASE - 150, mid + HILL_BASE + 150)
    ladders = ((160, 200), (mirror(200), mirror(160)))
    glass = (mid - 20, mid + 20)
    plat = floor - 230
    parts = ['<map name="%s">\n' % name, '  <bounds x="0" y="0" width="%d" height="%d"/>\n' % (width, floor + 400)]
    third = width // 3
    for i, material in enumerate(materials):
        parts.append(body(box(i * third, floor, (i + 1) * third, floor + 200), GROUND, material,
                          texture="Textures/Terrain/%s" % material.lower()))
    for x0, x1 in ((0, 60), (width - 60, width)):
        parts.append(body(box(x0, floor - 600, x1, floor), "Wall", "Concrete", texture="Textures/Terrain/concrete"))
    for x0, x1 in ((DOOR, DOOR + 40), (mirror(DOOR + 40), mirror(DOOR))):
        parts.append(body(box(x0, floor - 600, x1, floor - 160), "Wall", "Concrete", texture="Textures/Terrain/concrete"))
    parts.append(body([(mid - HILL_TOP, top), (mid + HILL_TOP, top), (mid + HILL_BASE, floor), (mid - HILL_BASE, floor)],
                      GROUND, materials[1], texture="Textures/Terrain/%s" % materials[1].lower()))
    parts.append(body(box(glass[0], top - 80, glass[1], top), GROUND, "Glass", texture="Textures/Terrain/glass"))
    for x0, x1 in ((200, 420), (mirror(420), mirror(200))):
        parts.append(body(box(x0, plat, x1, plat + 16), PLATFORM, "Wood", oneway=True, texture="Textures/Terrain/wood"))
    for x0, x1 in ladders:
        parts.append(body(box(x0, plat, x1, floor), "Ladder", "Metal", texture="Textures/Terrain/ladder", layer="bg"))
    parts.append(body(box(mid - 700, floor - 300, mid - 500, floor - 100), texture="Textures/Terrain/backwall", layer="bg"))
    for x in (360, 430, 500):
        parts.append('  <spawn team="Red" x="%d" y="%d"/>\n' % (x, floor - 80))
        parts.append('  <spawn team="Green" x="%d" y="%d"/>\n' % (mirror(x), floor - 80))
    parts.append('  <base team="Red" x="290" y="%d"/>\n' % (floor - 5))
    parts.append('  <base team="Green" x="%d" y="%d"/>\n' % (mirror(290), floor - 5))
    parts.append('  <props layer="mid" alphaTest="true">\n')
    for x in crates:
        parts.append('    <prop prefab="crate" x="%d" y="%d"/>\n' % (x, floor - 32))
    parts.append('    <prop prefab="lamp" x="%d" y="%d"/>\n' % (310, plat - 32))
    parts.append('  </props>\n')
    parts.append('  <props layer="bg" parallax="0.9" alphaTest="true">\n')
    parts.append('    <prop prefab="barrel" x="%d" y="%d"/>\n' % (mid - 900, floor - 28))
    parts.append('  </props>\n')
    parts.append('  <background prefab="sky" type="Parallax" parallax="0.2" x="0" y="%d" layer="5" scale="2"/>\n' % background_y)
    parts.append('  <background prefab="hills" type="Scroller" x="%d" y="%d" vx="0.2" layer="4"/>\n' % (mid, floor - 150))
    parts.append('  <particle effect="Run_Dirt" x="%d" y="%d" background="true"/>\n' % (mid, top - 10))

    # waypoints 80 above the surface, across the floor and over the hill, clear of the crates and
    # the glass, with the one nearest each flag just behind it, so that a bot coming in from the
    # doorway stops on the flag; then one on each platform
    half = [110, 250, 480, crates[0] - 100, crates[0] + 100, mid - 430, mid - 160]
    xs = half + [mirror(x) for x in reversed(half)]
    ids = [(i + 1, x) for i, x in enumerate(xs)]
    for i, x in ids:
        parts.append('  <waypoint id="%d" x="%d" y="%d"/>\n' % (i, x, ground(x) - 80))
    n = len(ids)
    obstacles = [(c - 32, c + 32) for c in crates] + [glass] + list(ladders)
    for k in range(n - 1):
        (a, xa), (b, xb) = ids[k], ids[k + 1]
        flags = []
        if any(xa < o[0] and xb > o[1] for o in obstacles): flags.append("Jump")
        if k == 0: flags.append("DefensiveLeft")
        if k == n - 2: flags.append("DefensiveRight")
        if k == 1: flags.append("Team2")
        if k == n - 3: flags.append("Team1")
        if abs((xa + xb) / 2 - mid) < HILL_BASE: flags.append("KillFloor")
        t = ", ".join(flags)
        parts.append('  <edge a="%d" b="%d"%s/>\n' % (a, b, ' typeA="%s" typeB="%s"' % (t, t) if t else ""))
    # in each base: up the ladder from the floor to the platform, and down through it
    for foot, down, x in ((3, 2, 260), (n - 2, n - 1, mirror(260))):
        n += 1
        parts.append('  <waypoint id="%d" x="%d" y="%d"/>\n' % (n, x, plat - 80))
        parts.append('  <edge a="%d" b="%d" typeA="Cover" typeB="Cover"/>\n' % (foot, n))
        parts.append('  <edge a="%d" b="%d" typeA="Jump" typeB="Jump"/>\n' % (n, down))
    parts.append('</map>\n')
    write("Maps/%s.xml" % name, "".join(parts))


make_map("Bridge", 3000, 1000, ["Concrete", "Dirt", "Metal"], 300)
make_map("Trainyard", 3400, 1100, ["Metal", "Concrete", "Dirt"], 400)
make_map("Complex", 2800, 900, ["Concrete", "Metal", "Dirt"], 200)

# ---------------------------------------------------------------- skeletons
BONE = ('<bone id="%d" pos="%s,%s" rotOffset="0" rot="0" rec="%d,%d,%d,%d" Origin="%s,%s" SegmentLength="0" '
        'LayerDepth="%s" Locked="False" BoneType="%s" HasTexture="%s"%s>')


def bone_xml(b, children, indent):
    id_, pos, kind, rect, origin, depth, textured = b
    kids = children.get(id_, [])
    head = BONE % (id_, pos[0], pos[1], rect[0], rect[1], rect[2], rect[3], origin[0], origin[1], depth, kind,
                   "True" if textured else "False", "" if kids else "/")
    if not kids:
        return indent + head + "\n"
    return indent + head + "\n" + "".join(bone_xml(c, children, indent + "  ") for c in kids) + indent + "</bone>\n"


def skeleton(bones):
    """bones: (id, parent, pos, type, rect, origin, depth, textured); returns nested xml of the root."""
    children = {}
    root = None
    for id_, parent, *rest in bones:
        entry = (id_,) + tuple(rest)
        if parent is None:
            root = entry
        else:
            children.setdefault(parent, []).append(entry)
    return bone_xml(root, children, "  ")


def limb(id_, parent, pos, parent_pos, kind, thickness, depth, y):
    length = int(round(math.hypot(pos[0] - parent_pos[0], pos[1] - parent_pos[1]))) or 1
    return (id_, parent, pos, kind, (0, y, length, thickness), (length, thickness // 2), depth, True)


P = {0: (0, 0), 1: (0, -45), 2: (0, -62), 3: (4, -40), 4: (34, -40), 5: (-2, -40), 6: (28, -36),
     7: (4, 42), 8: (4, 86), 9: (-4, 42), 10: (-4, 86)}
SOLDIER = [
    (0, None, P[0], "None", (0, 0, 1, 1), (0, 0), 0.5, False),
    limb(1, 0, P[1], P[0], "TorsoBack", 22, 0.5, 0),
    (2, 1, P[2], "Head", (0, 30, 18, 18), (9, 9), 0.45, True),
    limb(3, 1, P[3], P[1], "RShoulder", 8, 0.3, 50),
    limb(4, 3, P[4], P[3], "RightHand", 8, 0.3, 60),
    limb(5, 1, P[5], P[1], "None", 8, 0.7, 50),
    limb(6, 5, P[6], P[5], "LeftHand", 8, 0.7, 70),
    limb(7, 0, P[7], P[0], "UpperLegRight", 12, 0.4, 80),
    limb(8, 7, P[8], P[7], "LowerLegRight", 10, 0.4, 100),
    limb(9, 0, P[9], P[0], "UpperLegLeft", 12, 0.6, 80),
    limb(10, 9, P[10], P[9], "LowerLegLeft", 10, 0.6, 100),
]
GUN = [
    (0, None, (0, 0), "None", (0, 0, 1, 1), (0, 0), -0.01, False),
    (1, 0, (40, 0), "Muzzle", (0, 120, 40, 8), (40, 4), -0.01, True),
    (2, 0, (14, -3), "Unknown_11", (0, 0, 1, 1), (0, 0), -0.01, False),
    (3, 0, (10, 6), "Plate", (0, 130, 8, 12), (4, 0), -0.012, True),
    (4, 0, (30, -4), "GUIElement", (0, 0, 1, 1), (0, 0), -0.01, False),
    (5, 0, (6, 8), "Bone4", (0, 0, 1, 1), (0, 0), -0.01, False),
]
WEAPONS = {"striker": ["sniper", "Glock", "Glock2"], "grunt": ["ak", "colt"], "destroyer": ["shotgun", "deagle"]}
for kind, guns in WEAPONS.items():
    xml = ['<skeleton texture="Textures/Skeletons/red_%s">\n' % kind, skeleton(SOLDIER)]
    for gun in guns:
        xml.append('  <attachment name="%s">\n' % gun)
        xml.append('    <mount name="Hand" bone="4"/>\n    <mount name="Holster" bone="1"/>\n    <mount name="LHand" bone="6"/>\n')
        xml.append(skeleton(GUN).replace("\n  ", "\n    ").replace("  <bone id=\"0\"", "    <bone id=\"0\"", 1))
        xml.append('  </attachment>\n')
    xml.append('</skeleton>\n')
    write("Skeletons/skeleton_%s.sk" % kind, "".join(xml))

# ---------------------------------------------------------------- animations
# (frames, ticksPerFrame, playType, {frame: [(bone, first, last)]}); rotations are offsets from the pose.
def swing(frames, keys, bones_a=(7, 3), bones_b=(9, 5), amount=0.5):
    """Limbs swinging back and forth: a key on each listed frame, alternating direction."""
    out = {}
    for n, f in enumerate(keys):
        s = amount if n % 2 == 0 else -amount
        out[f] = [(b, s, -s) for b in bones_a] + [(b, -s, s) for b in bones_b]
    return out


ARM_AIM = {0: [(4, -1.5707964, 1.5707964), (6, -1.5707964, 1.5707964)]}
CROUCH = {0: [(7, 0, -0.8), (8, 0, 0.9), (9, 0, -0.8), (10, 0, 0.9)]}
ANIMS = {
    "light2_idle": (2, 20, "Loop", {0: [(1, 0, 0.03)], 1: [(1, 0.03, 0)]}),
    "light2_walk": (8, 4, "Loop", swing(8, (0, 2, 4, 6))),
    "light2_run": (16, 2, "Loop", swing(16, (0, 2, 6, 10, 14), amount=0.8)),
    "destroyer_run": (16, 2, "Loop", swing(16, (0, 2, 6, 10, 14), amount=0.7)),
    "light2_run_move": (16, 2, "Loop", swing(16, (0, 2, 6, 10, 14), amount=0.8)),
    "light2_climb": (18, 3, "Loop", swing(18, (0, 2, 6, 10, 14), bones_a=(3, 9), bones_b=(5, 7), amount=0.6)),
    "light2_climb_geton": (4, 4, "OneShot", {0: [(3, 0, -1.2), (5, 0, -1.2)]}),
    "light2_climb_slide": (2, 6, "Loop", {0: [(3, -1.2, -1.2), (5, -1.2, -1.2)]}),
    "light2_crouch": (4, 3, "OneShot", CROUCH),
    "light2_crouch_walk": (8, 4, "Loop", {0: CROUCH[0], 2: [(7, -0.5, -1.0), (9, -1.0, -0.5)],
                                          4: [(7, -1.0, -0.5), (9, -0.5, -1.0)], 6: CROUCH[0]}),
    "light2_death": (6, 4, "OneShot", {0: [(1, 0, 1.4), (7, 0, 1.2), (9, 0, 1.2)]}),
    "light2_death_back": (6, 4, "OneShot", {0: [(1, 0, -1.4), (7, 0, -1.2), (9, 0, -1.2)]}),
    "light2_fall_death": (6, 4, "OneShot", {0: [(1, 0, 1.5), (7, 0, 1.3), (9, 0, 1.3)]}),
    "light2_jump": (4, 4, "OneShot", {0: [(7, 0, -0.6), (9, 0, -0.4)]}),
    "light2_jump_forward": (4, 4, "OneShot", {0: [(7, 0, -0.9), (9, 0, 0.3)]}),
    "light2_jump_back": (4, 4, "OneShot", {0: [(7, 0, 0.3), (9, 0, -0.9)]}),
    "light2_fall_recover": (4, 3, "OneShot", CROUCH),
    "light2_rolldive": (8, 3, "OneShot", {0: [(0, 0, 3.1415927)], 4: [(0, 3.1415927, 6.2831853)]}),
    "light2_slidestop": (4, 4, "OneShot", {0: [(7, -0.6, 0), (9, 0.4, 0)]}),
    "striker_win": (4, 8, "Loop", {0: [(3, 0, -2.5)], 2: [(3, -2.5, 0)]}),
    "grunt_win": (4, 8, "Loop", {0: [(5, 0, -2.5)], 2: [(5, -2.5, 0)]}),
    "destroyer_win": (4, 8, "Loop", {0: [(3, 0, -2.5), (5, 0, -2.5)], 2: [(3, -2.5, 0), (5, -2.5, 0)]}),
    "grenade_throw": (6, 3, "OneShot", {0: [(3, 0, -2.0)], 3: [(3, -2.0, 0.5)]}),
    "grenade_getout": (4, 3, "OneShot", {0: [(3, 0.5, 0)]}),
    "grenade_aim": (2, 20, "Loop", ARM_AIM),
}
for weapon in ("ak", "colt", "shotgun"):
    ANIMS["light2_%s_aim" % weapon] = (2, 20, "Loop", ARM_AIM)
    ANIMS["light2_%s_aim_crouched" % weapon] = (2, 20, "Loop", dict(ARM_AIM))
    ANIMS["light2_%s_recoil" % weapon] = (3, 2, "OneShot", {0: [(4, -0.15, 0), (3, -0.1, 0)]})
for name in ("destroyer_revolver_aim", "striker_glock_aim", "striker_sniper_aim", "striker_sniper_aim_idle",
             "striker_sniper_aim_crouched"):
    ANIMS[name] = (2, 20, "Loop", ARM_AIM)
ANIMS["striker_glock_fire"] = (3, 2, "OneShot", {0: [(4, -0.15, 0), (6, -0.15, 0)]})
for name in ("grunt_ak_reload", "light2_colt_reload", "destroyer_revolver_reload", "striker_glock_reload",
             "destroyer_m60_reload", "striker_sniper_reload"):
    ANIMS[name] = (12, 5, "OneShot", {0: [(6, 0, 0.6)], 6: [(6, 0.6, 0)]})
ANIMS["striker_sniper_recoke"] = (6, 4, "OneShot", {0: [(6, 0, 0.4)], 3: [(6, 0.4, 0)]})
for name in ("light2_ak_getout", "light2_colt_getout", "light2_ak_getoutclimb"):
    ANIMS[name] = (6, 3, "OneShot", {0: [(3, 1.2, 0)]})
for name in ("light2_rifle_melee", "light2_rifle_melee2"):
    ANIMS[name] = (8, 3, "OneShot", {0: [(3, 0, -0.8)], 4: [(3, -0.8, 0.6)], 6: [(3, 0.6, 0)]})
# on the gun skeletons
ANIMS["colt_spin"] = (8, 2, "OneShot", {0: [(1, 0, 3.1415927)], 4: [(1, 3.1415927, 6.2831853)]})
ANIMS["glock_chamber"] = (6, 2, "OneShot", {0: [(3, 0, 0.3)], 3: [(3, 0.3, 0)]})
ANIMS["m60_chainshake"] = (4, 2, "Loop", {0: [(5, 0, 0.2)], 2: [(5, 0.2, 0)]})
ANIMS["m60_reload"] = (8, 3, "OneShot", {0: [(3, 0, 0.4)], 4: [(3, 0.4, 0)]})
ANIMS["ak_reload"] = (8, 3, "OneShot", {0: [(3, 0, 0.4)], 4: [(3, 0.4, 0)]})


def animation(frames, tpf, play, keys):
    out = ['<animation ticksPerFrame="%s" frames="%d" playType="%s">\n' % (tpf, frames, play)]
    ordered = sorted(keys)
    for i, f in enumerate(ordered):
        span = ((ordered[i + 1] if i + 1 < len(ordered) else frames - 1) - f) * tpf or tpf
        out.append('  <frame index="%d">\n' % f)
        for b, first, last in keys[f]:
            out.append('    <bone boneID="%d" totalTicks="%d"><rotation first="%s" last="%s"/></bone>\n'
                       % (b, span, first, last))
        out.append('  </frame>\n')
    out.append('</animation>\n')
    return "".join(out)


for name, spec in ANIMS.items():
    write("Animations/%s.an" % name, animation(*spec))

# ---------------------------------------------------------------- particles
def system(name, count, texture_def, blend, duration, rate, life, speed, angle, scale, gravity=0, color="1,1,1,1",
           end="1,1,1,1", distance=(0, 0)):
    c = color.split(","); e = end.split(",")
    v4 = lambda tag, v: "<%s>\n<X>%s</X>\n<Y>%s</Y>\n<Z>%s</Z>\n<W>%s</W>\n</%s>" % (tag, v[0], v[1], v[2], v[3], tag)
    fields = [
        "<Name>%s</Name>" % name, "<ParticleCount>%d</ParticleCount>" % count, v4("Color", c), v4("EndColor", e),
        "<TweenColor>%s</TweenColor>" % ("true" if color != end else "false"), "<TextureName>texture1</TextureName>",
        "<TextureDef>%d</TextureDef>" % texture_def, "<BlendMode>%s</BlendMode>" % blend,
        "<Duration>%s</Duration>" % duration, "<InitialDelay>0</InitialDelay>",
        "<ParticlesPerSecond>%s</ParticlesPerSecond>" % rate,
        "<DurationMinimum>%s</DurationMinimum>" % life[0], "<DurationMaximum>%s</DurationMaximum>" % life[1],
        "<VelocityMinimum>%s</VelocityMinimum>" % speed[0], "<VelocityMaximum>%s</VelocityMaximum>" % speed[1],
        "<AccelerationMinimum>0</AccelerationMinimum>", "<AccelerationMaximum>0</AccelerationMaximum>",
        "<ScaleMinimum>%s</ScaleMinimum>" % scale[0], "<ScaleMaximum>%s</ScaleMaximum>" % scale[1],
        "<OpacityMinimum>0.8</OpacityMinimum>", "<OpacityMaximum>1</OpacityMaximum>",
        "<ReleaseAngleMinimum>%s</ReleaseAngleMinimum>" % angle[0], "<ReleaseAngleMaximum>%s</ReleaseAngleMaximum>" % angle[1],
        "<ReleaseDistanceMinimum>%s</ReleaseDistanceMinimum>" % distance[0],
        "<ReleaseDistanceMaximum>%s</ReleaseDistanceMaximum>" % distance[1],
        "<AngularVelocityMin>-2</AngularVelocityMin>", "<AngularVelocityMax>2</AngularVelocityMax>",
        "<SizeCurve>\n<c>1</c>\n<c>0.5</c>\n</SizeCurve>", "<OpacityCurve>\n<c>1</c>\n<c>0</c>\n</OpacityCurve>",
        "<Gravity>%s</Gravity>" % gravity, "<WindResistance>0</WindResistance>", '<SubSystem has="false" />']
    return "<ParticleSystem>\n" + "\n".join(fields) + "\n</ParticleSystem>"


RED, ORANGE, GREY, BROWN, WHITE = "0.6,0,0,1", "1,0.6,0.1,1", "0.5,0.5,0.5,1", "0.4,0.3,0.2,1", "1,1,1,1"
EFFECTS = {
    "Blood": system("blood", 12, 1, "AlphaBlend", 0.1, 120, (0.3, 0.6), (40, 160), (0, 360), (0.3, 0.6), 300, RED, RED),
    "Blood_Large": system("blood", 24, 1, "AlphaBlend", 0.15, 160, (0.4, 0.8), (60, 220), (0, 360), (0.5, 1), 300, RED, RED),
    "ConcreteSparkLarge": system("sparks", 12, 1, "Additive", 0.1, 120, (0.2, 0.4), (80, 240), (0, 360), (0.2, 0.4), 200, ORANGE, GREY),
    "Dirt": system("dirt", 12, 1, "AlphaBlend", 0.1, 120, (0.3, 0.6), (40, 160), (200, 340), (0.3, 0.6), 300, BROWN, BROWN),
    "ExplosionScreenWidth": system("boom", 60, 1, "Additive", 0.3, 200, (0.5, 1), (200, 900), (0, 360), (1, 3), 0, ORANGE, GREY),
    "GlassShards": system("glass", 12, 1, "AlphaBlend", 0.1, 120, (0.3, 0.6), (60, 200), (0, 360), (0.2, 0.5), 400, WHITE, WHITE),
    "GrenadeExplosion": system("boom", 40, 1, "Additive", 0.2, 200, (0.4, 0.8), (100, 400), (0, 360), (1, 2.5), 0, ORANGE, GREY),
    "Jump_Dust": system("dust", 10, 1, "AlphaBlend", 0.1, 100, (0.3, 0.5), (20, 60), (180, 360), (0.5, 1), 0, GREY, GREY),
    "MetalSparkLarge": system("sparks", 12, 1, "Additive", 0.1, 120, (0.2, 0.4), (80, 260), (0, 360), (0.2, 0.4), 200, ORANGE, ORANGE),
    "MuzzleFlash": system("flash", 4, 1, "Additive", 0.05, 80, (0.05, 0.1), (0, 10), (0, 360), (0.8, 1.2), 0, ORANGE, ORANGE),
    "RifleShot": system("smoke", 8, 1, "AlphaBlend", 0.1, 80, (0.3, 0.6), (10, 40), (0, 360), (0.5, 1), 0, GREY, GREY),
    "Run_Concrete": system("dust", 6, 1, "AlphaBlend", 0.1, 60, (0.2, 0.4), (10, 40), (180, 360), (0.3, 0.6), 0, GREY, GREY),
    "Run_Dirt": system("dirt", 6, 1, "AlphaBlend", 0.1, 60, (0.2, 0.4), (10, 40), (180, 360), (0.3, 0.6), 0, BROWN, BROWN),
    "ScoreParticle": system("score", 20, 1, "Additive", 0.3, 60, (0.5, 1), (40, 120), (0, 360), (0.3, 0.6), 0, WHITE, ORANGE),
    "Spawn_Effect": system("spawn", 20, 1, "Additive", 0.3, 60, (0.4, 0.8), (20, 80), (0, 360), (0.5, 1), 0, WHITE, WHITE),
    "VFX_Pickup": system("pickup", 12, 1, "Additive", 0.2, 60, (0.3, 0.6), (20, 80), (250, 290), (0.3, 0.6), 0, WHITE, WHITE),
    "WoodSparkLarge": system("splinters", 12, 1, "AlphaBlend", 0.1, 120, (0.2, 0.5), (60, 200), (0, 360), (0.2, 0.5), 300, BROWN, BROWN),
}
for name, ps in EFFECTS.items():
    write("particles/%s.xml" % name, "<ParticleEffect>\n<Name>%s</Name>\n<Position>\n<X>0</X>\n<Y>0</Y>\n</Position>\n"
          "<ParticleSystems>\n%s\n</ParticleSystems>\n</ParticleEffect>\n" % (name, ps))
write("particles/xml/TextureDefinitions.xml", '<Definitions>\n  <texts Texture="texture1">\n'
      '    <def Name="shell" X="0" Y="0" W="6" H="3"/>\n    <def Name="particle" X="8" Y="0" W="16" H="16"/>\n'
      '  </texts>\n</Definitions>\n')

# ---------------------------------------------------------------- audio
CUES = ("Grenade_Explode Grenade_PullPin HUD_Bonus_Ammo HUD_Bonus_Health HUD_Bonus_Pack HUD_Flag_Capture "
        "HUD_Flag_Capture_Opponent HUD_Flag_Drop HUD_Flag_Pickup HUD_Flag_Stolen HUD_Kill_Msg HUD_LevelUp HUD_Match_Over "
        "HUD_Match_Scoring Impact_Concrete Impact_Earth Impact_Glass Impact_Metal Impact_Wood Menu_Cancel Menu_Move "
        "Menu_Select Menu_Select2 Menu_Select2Alt Menu_SelectAlt Music_Bridge Music_Complex Music_Trainyard Shell_Fall "
        "Soldier_Crouch Soldier_Die Soldier_Dismount_Ladder Soldier_Fall_Damage Soldier_Fall_Death "
        "Soldier_Footstep_Concrete_Left Soldier_Footstep_Concrete_Right Soldier_Footstep_Earth_Left "
        "Soldier_Footstep_Earth_Right Soldier_Footstep_Ladder_Left Soldier_Footstep_Ladder_Right "
        "Soldier_Footstep_Metal_Left Soldier_Footstep_Metal_Right Soldier_Footstep_Wood_Left Soldier_Footstep_Wood_Right "
        "Soldier_Hit Soldier_Jump Soldier_Land Soldier_Melee_Hit Soldier_Melee_Swing Soldier_Mount_Ladder "
        "Soldier_Move_Foley_Left Soldier_Move_Foley_Right Soldier_SlideStop_Long Soldier_SlideStop_Short "
        "Whitenoise M4_Fire m4_burst M4_Slide_Out M4_Slide_In M4_Chamber HK45_Dryfire HK45_Fire Revolver_Dryfire "
        "Revolver_Fire Revolver_Open Revolver_Close Autoglock_Dryfire Autoglock_Fire Autoglock_Slide_Out "
        "Autoglock_Slide_In Autoglock_Chamber LMG_Dryfire LMG_Fire LMG_Chain Sniper_Dryfire Sniper_Fire Sniper_BoltAction").split()


def category(cue):
    if cue.startswith("Menu_"): return "Menu"
    if cue.startswith("HUD_"): return "HUD"
    if cue.startswith("Music_") or cue == "Whitenoise": return "Ambience"
    if cue.startswith("Soldier_"): return "Soldier"
    return "Weapon"


write("Audio/Data/Categories.xml", "<Categories>\n" + "".join(
    '  <Category Name="%s" MaxDistance="2000" Curve="Falloff"/>\n' % c
    for c in ("Ambience", "HUD", "Menu", "Weapon", "Soldier")) + "</Categories>\n")
write("Audio/Data/Cues.xml", "<Cues>\n" + "".join(
    '  <Cue Name="%s" MaxInstances="%d" Category="%s" Loop="%s">\n'
    '    <Clip MinVolume="0.9" MaxVolume="1" MinPitch="0" MaxPitch="0">\n'
    '      <SoundEffect Path="Sounds/silence"/>\n    </Clip>\n  </Cue>\n'
    % (c, 4 if category(c) in ("Soldier", "Weapon") else 1, category(c),
       "true" if c.startswith("Music_") or c == "Whitenoise" else "false") for c in CUES) + "</Cues>\n")

# Writes the placeholder icons the add-in loads by name (DeployOutlookAddIn.Resources.<name>.ico):
# plain 16x16 32-bit squares of one colour each, no artwork. Run: python3 make_placeholder_icons.py
import struct

ICONS = {
    "newset_idle.ico": (0x2E, 0x7D, 0x32),
    "newset_synchronizing.ico": (0x19, 0x76, 0xD2),
    "newset_noconnection.ico": (0xC6, 0x28, 0x28),
    "newset_newmessage.ico": (0xF9, 0xA8, 0x25),
    "newset_updateavailable.ico": (0x6A, 0x1B, 0x9A),
    "newset_offline.ico": (0x75, 0x75, 0x75),
    "sync.ico": (0x19, 0x76, 0xD2),
    "sync_off.ico": (0x90, 0xA4, 0xAE),
    "sync_folder.ico": (0x00, 0x89, 0x7B),
    "sync_folder_off.ico": (0x90, 0xA4, 0xAE),
}

def icon(rgb, size=16):
    r, g, b = rgb
    pixels = bytes([b, g, r, 0xFF]) * (size * size)
    mask = b"\x00" * (((size + 31) // 32) * 4 * size)
    header = struct.pack("<IiiHHIIiiII", 40, size, size * 2, 1, 32, 0, len(pixels) + len(mask), 0, 0, 0, 0)
    image = header + pixels + mask
    return struct.pack("<HHH", 0, 1, 1) + struct.pack("<BBBBHHII", size, size, 0, 0, 1, 32, len(image), 22) + image

for name, rgb in ICONS.items():
    with open(name, "wb") as f:
        f.write(icon(rgb))

# Writes the CDN files of the timed events from these plain sources: the game's encrypted databases (AES-256-CBC,
# key SHA-256 of the passphrase in src/.../Encryption.cs, IV in front, Base64), ChallengeList.json as it is, the
# minimap levels (copies of a Resources level), and their TOC.json entries, sorted by fileName.
import base64, hashlib, json, os, shutil
from cryptography.hazmat.primitives import padding
from cryptography.hazmat.primitives.ciphers import Cipher, algorithms, modes

here = os.path.dirname(os.path.abspath(__file__))
cdn = os.path.join(here, "..", "cdn")
key = hashlib.sha256(b"QuameVio.Lannodex.Encryption").digest()

def encrypt(text):
    iv = os.urandom(16)
    padder = padding.PKCS7(128).padder()
    data = padder.update(text.encode("utf-8")) + padder.finalize()
    enc = Cipher(algorithms.AES(key), modes.CBC(iv)).encryptor()
    return base64.b64encode(iv + enc.update(data) + enc.finalize()).decode("ascii")

written = []
for name in ["PapaQuestDatabase.json", "SeasonalEventDatabase.json", "MinimapEventDatabase.json", "UnlimitedHeartsEventDatabase.json", "RewardDatabaseVersioned.json"]:
    with open(os.path.join(here, name)) as f:
        text = json.dumps(json.load(f), separators=(",", ":"))
    with open(os.path.join(cdn, name), "w") as f:
        f.write(encrypt(text))
    written.append(name)
shutil.copy(os.path.join(here, "ChallengeList.json"), os.path.join(cdn, "ChallengeList.json"))
written.append("ChallengeList.json")
for i in (1, 2, 3):
    name = "minimap_level_%d.json" % i
    shutil.copy(os.path.join(here, "..", "..", "..", "src", "Assets", "Resources", "LevelData", "level_90%d.json" % (1 + (i + 1) % 2)), os.path.join(cdn, name))
    written.append(name)

toc_path = os.path.join(cdn, "TOC.json")
with open(toc_path) as f:
    entries = json.load(f)["TOC"]
names = {e["fileName"] for e in entries}
for name in written:
    if name not in names:
        entries.append({"fileName": name, "CDNURL": "{cdn}" + name, "VersionedCDNURL": "{cdn}" + name, "lastModifiedOn": "1765324800"})
entries.sort(key=lambda e: e["fileName"])
with open(toc_path, "w") as f:
    f.write('{\n  "TOC": [\n' + ",\n".join("    " + json.dumps(e) for e in entries) + "\n  ]\n}\n")

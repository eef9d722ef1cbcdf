# Writes the CDN files of the timed events from these plain sources: the game's encrypted databases (AES-256-CBC,
# key SHA-256 of the passphrase in src/.../Encryption.cs, IV in front, Base64), ChallengeList.json as it is, the
# minimap levels (minimap_level_N.json here, gzipped and encrypted), and their TOC.json entries, sorted by fileName.
import base64, gzip, hashlib, json, os, shutil
from cryptography.hazmat.primitives import padding
from cryptography.hazmat.primitives.ciphers import Cipher, algorithms, modes

here = os.path.dirname(os.path.abspath(__file__))
cdn = os.path.join(here, "..", "cdn")
key = hashlib.sha256(b"QuameVio.Lannodex.Encryption").digest()

def encrypt_bytes(plain):
    iv = hashlib.sha256(plain).digest()[:16]  # stable output for the same source
    padder = padding.PKCS7(128).padder()
    data = padder.update(plain) + padder.finalize()
    enc = Cipher(algorithms.AES(key), modes.CBC(iv)).encryptor()
    return iv + enc.update(data) + enc.finalize()

def encrypt(text):
    return base64.b64encode(encrypt_bytes(text.encode("utf-8"))).decode("ascii")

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
    # a level file as LannodexLevelLoader reads it: the level's JSON, gzipped, then encrypted (IV in front, raw bytes)
    name = "minimap_level_%d.bytes" % i
    with open(os.path.join(here, "minimap_level_%d.json" % i), "rb") as f:
        data = gzip.compress(f.read(), mtime=0)
    with open(os.path.join(cdn, name), "wb") as f:
        f.write(encrypt_bytes(data))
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

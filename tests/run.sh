#!/usr/bin/env bash
cd "$(dirname "$0")/.." || exit 1
T=$(mktemp -d) W=http://localhost:18080/
G=$T/game D=$T/site/downloads R="$T/reg/LocalMachine/software/wow6432node/blizzard entertainment/world of warcraft"
trap 'kill $WEB; rm -rf "$T"' EXIT
bau() { dotnet build "$@" >/dev/null || exit 1; }
bau src -o "$G"
bau stubs/wow -o "$G" -p:FileVersion=3.3.5.12340
bau stubs/wow -o "$T/Pandaria" -p:FileVersion=5.4.8.18414
cp -r stubs/site "$T/site"
mkdir -p "$D/Data" "$D/launcher" "$R"
echo "<values><value name='InstallPath' type='string'>$G</value></values>" > "$R/values.xml"
echo "Website=$W" > "$G/launcher.ini"
head -c 5000 /dev/urandom > "$D/Data/Patch-Y.MPQ"
S=$(sha256sum "$D/Data/Patch-Y.MPQ" | cut -c1-64)
liste() { echo "[{'datei':'Data/Patch-Y.MPQ','sha256':'$1','groesse':5000},{'datei':'Data/boese.exe','sha256':'0','groesse':1}]" > "$D/dateien.json"; }
echo "{'version':'9.0.0.0','datei':'Data/Patch-Y.MPQ','sha256':'$S'}" > "$D/launcher/launcher.json"
python3 stubs/website.py "$T/site" 18080 2>/dev/null & WEB=$!
until curl -s $W >/dev/null; do sleep 0.2; done
ok=0 bad=0
pruef() { if "$@"; then ok=$((ok+1)); else bad=$((bad+1)); echo "FAIL: $*"; fi; }
gleich() { diff "$1" <(shift; printf '%s\n' "$@"); }
cd "$G"

MONO_REGISTRY_PATH=$T/reg mono Launcher.exe --suche-test aus
sed -i 's/  ([0-9]* ms)$//' aus
pruef gleich aus "schnell $G" "gruendlich $G" "335 True" "pandaria $T/Pandaria"

liste 0
mono Launcher.exe --update-test aus
pruef grep -qx "FEHLER .*Patch-Y.MPQ" aus
pruef test ! -e Data/Patch-Y.MPQ.neu
liste $S
mono Launcher.exe --update-test aus
pruef gleich aus "fehlend 1" "danach fehlend 0" "erlaubt Data True, exe False, weg False, wow False"

TMPDIR=$T timeout 15 mono Launcher.exe
pruef cmp Launcher.exe.neu Data/Patch-Y.MPQ
pruef grep -qx "SelbstUpdate=9.0.0.0" launcher.ini

curl -s "${W}chat?seit=0&name=test&text=hallo" >/dev/null
mono Launcher.exe --bild news.png news
mono Launcher.exe --bild chat.png --chat
pruef grep -q PNG news.png
pruef grep -q PNG chat.png
pruef grep -qx "PandariaOrdner=$T/Pandaria" launcher.ini

echo "$ok passed, $bad failed"
[ $bad = 0 ]

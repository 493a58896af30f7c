#!/usr/bin/env bash
# Starts the whole system from bin/ (build it first: bash build-and-test.sh). Lays out the deployed
# folder DIR (default /tmp/brilavel): BrilavelService.exe, its ini, program.ver and programs0/ with
# ServiceRunner, PCGeneric, VQStoPC and ConfigPatcher and their ini files. Starts the Brilavel SOAP
# stand-in on 127.0.0.1:8731 (data in DIR/soap, client CLIENT1 on the PPG database DIR/data/ppg.mdb)
# and BrilavelService.exe under mono-service (log in DIR/service.log). With UPDATE=1 the update
# stand-in on 127.0.0.1:8732 also serves version 1, a copy of programs0.
# Stop: kill -TERM $(cat DIR/service.pid); kill $(cat DIR/standins.pid)
set -euo pipefail
bin=$(cd "$(dirname "$0")" && pwd)/bin
schema=$(cd "$(dirname "$0")" && pwd)/stubs/schema
dir=${1:-/tmp/brilavel}
for pids in "$dir/service.pid" "$dir/standins.pid"; do
    [ -f "$pids" ] && kill $(cat "$pids") 2>/dev/null || true
done
sleep 1
rm -rf "$dir"
mkdir -p "$dir/programs0" "$dir/soap/CLIENT1" "$dir/data" "$dir/vqs/Images" "$dir/webtrim"
cp "$bin"/*.exe "$bin"/*.dll "$dir/"
cp "$bin"/*.exe "$bin"/*.dll "$dir/programs0/"
echo 0 > "$dir/program.ver"
printf '[Application]\nversionDirectory=programs\n[Update]\nsleepInterval=10000\n' > "$dir/BrilavelService.ini"
printf '[Application]\nprogram1=PCGeneric\nprogram2=VQStoPC\n[PCGeneric]\nexec=PCGeneric.exe\neveryNSeconds=30\n[VQStoPC]\nexec=VQStoPC.exe\ncron=* * * * *\n' \
    > "$dir/programs0/ServiceRunner.ini"
printf '[Brilavel]\nsoapUrl=http://127.0.0.1:8731/\nclientHash1=CLIENT1\n' > "$dir/programs0/PCGeneric.ini"
printf '[Application]\npathToVQSfileOutputDirectory=%s/vqs/\npathToVQSImagesDirectory=%s/vqs/Images\npathToWebtrim3rdPartyDirectory=%s/webtrim/\n[Brilavel]\nsoapUrl=http://127.0.0.1:8731/\nclientHash=CLIENT1\nmaxImages=10\n' \
    "$dir" "$dir" "$dir" > "$dir/programs0/VQStoPC.ini"

# The client's quote package database and its config at the SOAP stand-in.
sqlite3 "$dir/data/ppg.mdb" < "$schema/ppg.sql"
sqlite3 "$dir/data/ppg.mdb" "INSERT INTO Quotes (QuoteNo, ImportStatus, VehMake, VehModel, Rego) VALUES ('Q100', 'NEW', 'HOLDEN', 'COMMODORE', 'ABC100'), ('Q101', 'NEW', 'FORD', 'FALCON', 'ABC101');
    INSERT INTO QuoteLines (QuoteNo, Description, LineQty, TradePrice, PartNR) VALUES ('Q100', 'BONNET', '1', '300', 'B1'), ('Q101', 'DOOR', '1', '500', 'D1');"
printf '{"ConfigID":"3","ConfigPath":"%s/data/ppg.mdb","ReserveSetting2":"%s/data","ReserveSetting4":"5","ConfigIntervalPeak":"20","ConfigIntervalOff":"40","ConfigPeakStart":"06:00","ConfigPeakEnd":"18:00"}' \
    "$dir" "$dir" > "$dir/soap/CLIENT1/config.json"
# One VQS export for VQStoPC.
printf '0102QUOTE_ID 2001\r\n0102VEHICLE TOYOTA\r\n0102MODEL COROLLA\r\n0502%-35s%-25s%10s%10s\r\n' 'BUMPER FRONT' '52119-02999' '' '420.50' > "$dir/vqs/2001.bms"

cd "$dir"
export MONO_IOMAP=all
setsid mono programs0/StandIns.exe soap 8731 "$dir/soap" > "$dir/soap.log" 2>&1 < /dev/null &
echo $! > "$dir/standins.pid"
if [ "${UPDATE:-0}" = 1 ]; then
    mkdir -p "$dir/versions/1"
    cp "$dir/programs0"/* "$dir/versions/1/"
    printf '[Application]\nversionDirectory=programs\nupdateUrl=http://127.0.0.1:8732/\n[Update]\nsleepInterval=10000\n' > "$dir/BrilavelService.ini"
    setsid mono programs0/StandIns.exe update 8732 "$dir/versions" > "$dir/update.log" 2>&1 < /dev/null &
    echo $! >> "$dir/standins.pid"
fi
sleep 2
setsid mono-service --no-daemon -l:"$dir/service.lock" "$dir/BrilavelService.exe" > "$dir/service.log" 2>&1 < /dev/null &
echo $! > "$dir/service.pid"
echo "Started in $dir: service log $dir/service.log, SOAP record $dir/soap/record.log"

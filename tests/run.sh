#!/usr/bin/env bash
# Builds the runner and runs it as a user would: stubs/ first on PATH, the app's stand-in in an
# install folder whose name holds a space. Output goes to files: the relaunched app keeps it open.
cd "$(dirname "$0")/.." && dotnet build src -v q -nologo > /dev/null || exit 1
runner=$PWD/src/bin/Debug/net10.0/InstallRunnerProc stubs=$PWD/stubs tmp=$(mktemp -d) pass=0 fail=0
dir="$tmp/app dir"
mkdir "$dir" && cp stubs/JPEGminiPro.exe "$dir"
trap 'pkill -x JPEGminiPro; rm -rf "$tmp"' EXIT
check() { if eval "$2"; then pass=$((pass + 1)); else fail=$((fail + 1)); echo "FAIL: $1"; fi; }
# starts the app's stand-in and waits until it runs under the app's name
start_app() {
  "$dir/JPEGminiPro.exe" > "$tmp/app" 2>&1 & app=$!
  until [ "$(cat /proc/$app/comm 2>/dev/null)" = JPEGminiPro ]; do sleep 0.1; done
}
# runs the runner with PATH set to $1; its output goes to $tmp/out
run() { PATH=$1 "$runner" "${@:2}" > "$tmp/out" 2>&1; } 2> /dev/null
# waits for the relaunched app's line, prints it and stops the app
relaunched() {
  for i in {1..100}; do grep -q ^JPEGminiPro "$tmp/out" && break; sleep 0.1; done
  grep ^JPEGminiPro "$tmp/out"; pkill -x JPEGminiPro
}

start_app
run "$stubs:$PATH" "$tmp/p.msi" "$dir"; wait $app; killed=$?
check "update stops the app, installs and starts the app again with its folder on PATH" \
  '[ $killed = 137 ] && grep -qx "msiexec /qb /i $tmp/p.msi" "$tmp/out" &&
  [ "$(relaunched)" = "JPEGminiPro in $dir with PATH=$stubs:$PATH:$dir" ]'

run "$stubs:$dir:$PATH" "$tmp/p.msi" "$dir"; same=$(relaunched)
run "$stubs:$dir-old:$PATH" "$tmp/p.msi" "$dir"
check "the folder is added to PATH unless it is a whole entry there" \
  '[ "$same" = "JPEGminiPro in $dir with PATH=$stubs:$dir:$PATH" ] &&
  [ "$(relaunched)" = "JPEGminiPro in $dir with PATH=$stubs:$dir-old:$PATH:$dir" ]'

start_app; run "$stubs:$PATH" "$tmp/p.msi"; status=$?
check "one argument fails before the app is stopped or msiexec runs" \
  '[ $status != 0 ] && ! grep -q ^msiexec "$tmp/out" && kill $app'

echo "$pass passed, $fail failed"
[ $fail = 0 ]

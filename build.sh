#!/bin/sh
# Builds FendaLix.exe and its tests, the Windows stand-ins of stubs/ into out/stubs, and the
# example update server's files into out/server. With "test", then runs the tests.
set -e
cd "$(dirname "$0")"
mkdir -p out/stubs out/server out/kit
cd stubs
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o ../out/stubs/libuser32.so user32.c
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o ../out/stubs/libkernel32.so kernel32.c machine.c
gcc -shared -fPIC -O2 -Wall -fvisibility=hidden -o ../out/stubs/libsetupapi.so setupapi.c machine.c
ln -sf libsetupapi.so ../out/stubs/libSETUPAPI.DLL.so
cp format.com ../out/stubs/
mcs -nologo -out:../out/kit/FWUpdate.exe kit/FWUpdate.cs
cp server/SSDFWUpdate.ini ../out/server/
cd ..
rm -f out/server/QT600ABBF0.zip
python3 -m zipfile -c out/server/QT600ABBF0.zip out/kit/FWUpdate.exe
dotnet build -nologo -v q tests/FendaLix.Tests.csproj
[ "$1" = test ] || exit 0
shift
runner=$(ls -d "${NUGET_PACKAGES:-$HOME/.nuget/packages}"/xunit.runner.console/2.9.3/tools/net48)
cp "$runner"/* tests/bin/Debug/net48/
exec ./start.sh mono "$PWD/tests/bin/Debug/net48/xunit.console.exe" "$PWD/tests/bin/Debug/net48/FendaLix.Tests.dll" -parallel none "$@"

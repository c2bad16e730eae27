#!/usr/bin/env bash
# Starts TorreNex under Mono as a user would, with the stand-in server for the Flickr and
# Photobucket services and the licence server (stubs/StandInServer, serving stubs/photos), the
# settings that point the program at it, and stubs/browser.sh registered as the default browser.
set -e
cd "$(dirname "$0")/.."
PORT=${PORT:-8780}
dotnet build src/TorreNex.csproj -v q -nologo -clp:ErrorsOnly
dotnet build stubs/StandInServer/StandInServer.csproj -v q -nologo -clp:ErrorsOnly
mono stubs/StandInServer/bin/Debug/net48/StandInServer.exe --port "$PORT" --photos stubs/photos &
SERVER=$!
trap 'kill $SERVER' EXIT
URL="http://127.0.0.1:$PORT"
csharp -e "
var k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(@\"Software\\TorreNex\");
k.SetValue(\"FlickrServiceUrl\", \"$URL/flickr/services/rest/\");
k.SetValue(\"PhotobucketServiceUrl\", \"$URL/photobucket/\");
k.SetValue(\"LicenceServerUrl\", \"$URL/licence\");
Microsoft.Win32.Registry.ClassesRoot.CreateSubKey(@\"htmlfile\\shell\\open\\command\").SetValue(\"\", \"\\\"$PWD/stubs/browser.sh\\\" \\\"%1\\\"\");"
MONO_IOMAP=all mono src/bin/Debug/net48/TorreNex.exe

#!/bin/bash
# Starts the stand-in for the DeepL, Google and Microsoft translation services (TranslationServiceStandIn in
# Stubs.dll) in the foreground on http://127.0.0.1:<port> and points the program in the folder given at it.
# Needs Mono (csharp). Safe to run again: the settings are replaced, not added twice.
#   usage        : start.sh [program folder, default bin/Debug/net48 of this tree] [port, default 8089]
#   settings     : the appSettings DeepLAddress, GoogleAddress, MicrosoftAddress and MicrosoftLanguagesAddress in
#                  the folder's TranslationEditor3.exe.config (a build that copies App.config again drops them)
#   API keys     : the stand-in wants a key for DeepL and Google, any text (Tools > Options)
# Stop it with Ctrl-C, or kill the pid it prints.
set -e
DIR="$(cd "$(dirname "$0")" && pwd)"
BIN="$(cd "${1:-$DIR/../../bin/Debug/net48}" && pwd)"
PORT=${2:-8089}
CONFIG="$BIN/TranslationEditor3.exe.config"

grep -q "<appSettings>" "$CONFIG" || sed -i 's#</configuration>#  <appSettings>\n  </appSettings>\n</configuration>#' "$CONFIG"
for k in DeepLAddress GoogleAddress MicrosoftAddress MicrosoftLanguagesAddress; do
  sed -i "/<add key=\"$k\"/d" "$CONFIG"
  sed -i "s#<appSettings>#<appSettings>\n    <add key=\"$k\" value=\"http://127.0.0.1:$PORT\" />#" "$CONFIG"
done

echo "pid $$"
exec csharp -r:"$BIN/Stubs.dll" -e "var s = new Stubs.TranslationServices.TranslationServiceStandIn($PORT); Console.WriteLine(\"serving \" + s.BaseAddress); System.Threading.Thread.Sleep(-1);"

# ビルド・テスト・起動（Linux: Mono + Xvfb）
USER32 = stubs/user32/libuser32.so
export LD_LIBRARY_PATH := $(CURDIR)/stubs/user32:$(LD_LIBRARY_PATH)

all: $(USER32)
	dotnet build stubs/Memorictionary/Memorictionary.csproj

$(USER32): stubs/user32/user32.c
	gcc -shared -fPIC -o $@ $< -lX11

test: $(USER32)
	xvfb-run -a -s "-screen 0 1280x1024x24" sh -c 'xcompmgr & dotnet test tests/Quidic.Tests/Quidic.Tests.csproj' 

run: all
	mono bin/Debug/net48/Quidic.exe

memorictionary: all
	mono stubs/Memorictionary/bin/Debug/net48/Memorictionary.exe

.PHONY: all test run memorictionary

# Builds FTSWTool, its tests and the Windows-API stand-in (stubs/), and runs the tests.
XBUILD = xbuild /nologo /verbosity:minimal

.PHONY: all build test run clean

all: build

build:
	$(XBUILD) FTSWTool.csproj
	$(XBUILD) tests/FTSWTool.Tests.csproj

test: build
	cd tests/bin && xvfb-run -a mono FTSWTool.Tests.exe

run: build
	cd bin && xvfb-run -a mono FTSWTool.exe

clean:
	rm -rf bin obj tests/bin tests/obj

# Builds FTSWTool, its tests and the Windows-API stand-in (stubs/), and runs the tests.
XBUILD = xbuild /nologo /verbosity:minimal

.PHONY: all build test run clean

all: build

build:
	$(XBUILD) FTSWTool.csproj
	$(XBUILD) tests/FTSWTool.Tests.csproj
	$(MAKE) -C stubs install DEST=$(CURDIR)/bin
	$(MAKE) -C stubs install DEST=$(CURDIR)/tests/bin

test: build
	rm -rf tests/bin/pedals && mkdir -p tests/bin/pedals
	cd tests/bin && FTSW_PEDAL_DIR=$(CURDIR)/tests/bin/pedals xvfb-run -a mono FTSWTool.Tests.exe

run: build
	cd bin && xvfb-run -a mono FTSWTool.exe

clean:
	rm -rf bin obj tests/bin tests/obj stubs/build

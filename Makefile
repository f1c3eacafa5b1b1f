# make test: build and run the tests; make run: start the tool against the device stand-in.
SHIM := $(CURDIR)/stubs/ttyshim.so
EXE := src/bin/Debug/net48/CalveMex.exe
# Without a display the window opens under Xvfb.
XRUN := $(if $(DISPLAY),,xvfb-run -a)

$(SHIM): stubs/ttyshim.c
	gcc -shared -fPIC -Wall -o $@ $< -ldl

test: $(SHIM)
	LD_PRELOAD=$(SHIM) xvfb-run -a dotnet test tests/CalveMex.Tests

run: $(SHIM)
	dotnet build src/CalveMex.csproj
	python3 stubs/device.py /dev/ttyUSB0 & stub=$$!; \
	LD_PRELOAD=$(SHIM) $(XRUN) mono $(EXE); status=$$?; \
	kill $$stub; exit $$status

.PHONY: test run

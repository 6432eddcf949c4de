@echo off
rem Stand-in installer of the sample application: registers its uninstall key as a real installer does.
reg add "HKCU\Software\Microsoft\Windows\CurrentVersion\Uninstall\AgoraSample" /v DisplayVersion /d 2.1.0 /f >nul

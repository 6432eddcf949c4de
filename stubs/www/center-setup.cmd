@echo off
rem Stand-in for the program's installer: a real one replaces the program and relaunches it.
exit /b 0

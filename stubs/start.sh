#!/usr/bin/env bash
# Starts what the program needs on this machine: the RabbitMQ broker (Debian's rabbitmq-server),
# the management server stand-in on 127.0.0.1:18080 and the device stand-in. Logs go to stubs/*.log.
cd "$(dirname "$0")"
rabbitmq-diagnostics -q check_running >/dev/null 2>&1 || service rabbitmq-server start >/dev/null
until rabbitmq-diagnostics -q check_port_connectivity >/dev/null 2>&1; do sleep 1; done
pkill -f "stubs/mgmserver.py|stubs/device.py" ; sleep 0.5
nohup /usr/bin/python3 "$PWD/mgmserver.py" 18080 >mgmserver.log 2>&1 &
nohup /usr/bin/python3 "$PWD/device.py" >device.log 2>&1 &
until grep -q serving device.log 2>/dev/null; do sleep 0.5; done

#!/usr/bin/env bash
# Builds and starts the site on 127.0.0.1 (PORT, default 8080) with the stand-ins and the sample data:
# fastcgi-mono-server4 behind nginx. Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$0")"
root=$PWD
port=${PORT:-8080}
fcgi=$((port + 1))
need=()
command -v mono >/dev/null || need+=(mono-complete)
command -v gcc >/dev/null || need+=(gcc)
command -v fastcgi-mono-server4 >/dev/null || need+=(mono-fastcgi-server4)
command -v nginx >/dev/null || need+=(nginx-light)
if [ ${#need[@]} -gt 0 ]; then
	apt-get update -qq
	DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${need[@]}"
fi
gcc -shared -fPIC -O2 -w -o stubs/ms_scada_native/libms_scada_native.so stubs/ms_scada_native/ms_scada_native.c -lm
dotnet build Telrelor.Web.WebHMI/Telrelor.Web.WebHMI.csproj -v q -nologo

site=$root/Telrelor.Web.WebHMI
run=$root/.run
mkdir -p "$run/tmp" "$site/App_Data"
cat > "$run/nginx.conf" <<CONF
daemon off;
worker_processes 1;
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events { worker_connections 64; }
http {
    access_log $run/nginx-access.log;
    client_body_temp_path $run/tmp;
    fastcgi_temp_path $run/tmp;
    proxy_temp_path $run/tmp;
    uwsgi_temp_path $run/tmp;
    scgi_temp_path $run/tmp;
    client_max_body_size 20m;
    server {
        listen 127.0.0.1:$port;
        root $site;
        location / {
            include /etc/nginx/fastcgi_params;
            fastcgi_param PATH_INFO "";
            fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
            fastcgi_pass 127.0.0.1:$fcgi;
        }
    }
}
CONF

export SCADA_STUB_DATA=${SCADA_STUB_DATA:-$root/stubs/data}
export LD_LIBRARY_PATH="$root/stubs/ms_scada_native${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}" MONO_IOMAP=all
fastcgi-mono-server4 /applications=/:"$site" /socket=tcp:127.0.0.1:$fcgi > "$run/fastcgi.log" 2>&1 &
mono_pid=$!
nginx -c "$run/nginx.conf" &
nginx_pid=$!
trap 'kill $nginx_pid $mono_pid 2>/dev/null; wait 2>/dev/null; echo stopped' INT TERM EXIT
echo "Telrelor WebHMI: http://127.0.0.1:$port/  (sign in as operator / Operator1! or supervisor / Supervisor1!)"
wait

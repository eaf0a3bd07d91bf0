#!/usr/bin/env bash
# Builds the solution and runs its tests. Installs and starts what the tests need:
# apache2 with mod_dav as the WebDAV library server on 127.0.0.1, and mono for the console updater.
set -u
cd "$(dirname "$0")"

need=()
command -v apache2 >/dev/null 2>&1 || [ -x /usr/sbin/apache2 ] || need+=(apache2)
command -v mono >/dev/null 2>&1 || need+=(mono-runtime)
if [ ${#need[@]} -gt 0 ]; then
    DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}" >/dev/null 2>&1 ||
        { apt-get update >/dev/null 2>&1 && DEBIAN_FRONTEND=noninteractive apt-get install -y "${need[@]}" >/dev/null; } ||
        { echo "could not install ${need[*]}" >&2; exit 1; }
fi

# The WebDAV share: a private apache2 bound to 127.0.0.1 on a free port, serving a temporary folder.
dav=$(mktemp -d)
port=$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')
mods=/usr/lib/apache2/modules
chmod 755 "$dav"
mkdir -p "$dav/www" "$dav/lock"
chown -R www-data:www-data "$dav/www" "$dav/lock"
cat > "$dav/httpd.conf" <<CONF
ServerName 127.0.0.1
LoadModule mpm_event_module $mods/mod_mpm_event.so
LoadModule authz_core_module $mods/mod_authz_core.so
LoadModule authz_user_module $mods/mod_authz_user.so
LoadModule authn_core_module $mods/mod_authn_core.so
LoadModule authn_file_module $mods/mod_authn_file.so
LoadModule auth_basic_module $mods/mod_auth_basic.so
LoadModule dav_module $mods/mod_dav.so
LoadModule autoindex_module $mods/mod_autoindex.so
LoadModule dav_fs_module $mods/mod_dav_fs.so
Listen 127.0.0.1:$port
User www-data
Group www-data
PidFile $dav/httpd.pid
ErrorLog $dav/error.log
DAVLockDB $dav/lock/DAVLock
DocumentRoot $dav/www
<Directory $dav/www>
    Dav On
    Options Indexes
    AllowOverride None
    Require all granted
</Directory>
<Directory $dav/www/private>
    AuthType Basic
    AuthName "library"
    AuthUserFile $dav/users
    Require valid-user
</Directory>
CONF
# One user for the folder that needs a login: name "aml", password in AML_WEBDAV_PASSWORD.
export AML_WEBDAV_USER=aml AML_WEBDAV_PASSWORD=amlpass
python3 -c 'import base64,hashlib,sys; print("aml:{SHA}" + base64.b64encode(hashlib.sha1(sys.argv[1].encode()).digest()).decode())' "$AML_WEBDAV_PASSWORD" > "$dav/users"
chmod 644 "$dav/users"
mkdir -p "$dav/www/private" && chown www-data:www-data "$dav/www/private"
/usr/sbin/apache2 -f "$dav/httpd.conf" -k start || { echo "apache2 did not start" >&2; exit 1; }
trap '/usr/sbin/apache2 -f "$dav/httpd.conf" -k stop >/dev/null 2>&1; sleep 1; rm -rf "$dav"' EXIT
export AML_WEBDAV_URL="http://127.0.0.1:$port/" AML_WEBDAV_ROOT="$dav/www"

dotnet test AmlEditor.sln

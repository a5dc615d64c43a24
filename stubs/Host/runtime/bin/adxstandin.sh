# adxstandin.sh - shared part of the stand-ins for the runtime engine's programs (valfil, adxpgs,
# adcrappgs, lornetro): not the runtime. Sourced by them, after the runtime's .profile has set
# ADXDIR and the database variables (DB_SERVERNAME, DB_PORT, PGSQL_SID, EXE_PSQL, SSL_MODE).
# A folder F lives in the application volume "A" that the console writes into
# $ADXDIR/cfg/configRuntime.json; its database login is kept in <volume A>/F/adxpgs.

# Stops with an error line on stdout (the traces the console reads) and exit status 1.
adx_fail() {
    printf "Error: %s\n" "$*"
    exit 1
}

# Folder, table and column names go into SQL as identifiers: letters, digits and _ only.
adx_check_name() {
    case "$1" in
        ''|*[!A-Za-z0-9_]*) adx_fail "invalid name '$1'" ;;
    esac
}

# Sets ADX_FOLDER_DIR to the directory of a folder: <path of the volume A>/<folder>.
adx_folder_dir() {
    [ -f "$ADXDIR/cfg/configRuntime.json" ] || adx_fail "$ADXDIR/cfg/configRuntime.json not found"
    ADX_FOLDER_DIR=$(awk -F'"' '/"path"/ { path = $4 } /"volume"/ && $4 == "A" { print path; exit }' "$ADXDIR/cfg/configRuntime.json")
    [ -n "$ADX_FOLDER_DIR" ] || adx_fail "no volume A in $ADXDIR/cfg/configRuntime.json"
    ADX_FOLDER_DIR="$ADX_FOLDER_DIR/$1"
}

# Value of a key of a login file (key=value lines).
adx_conn_value() {
    sed -n "s/^$2=//p" "$1" | head -n 1
}

# psql on the database of FOLDER with the folder's login, SQL given as -c arguments (and data on
# stdin); sets ADX_OUT to what it printed. Its messages are turned into an error line.
adx_psql_folder() {
    adx_folder_dir "$FOLDER"
    adx_conn="$ADX_FOLDER_DIR/adxpgs"
    [ -f "$adx_conn" ] || adx_fail "login file $adx_conn not found (adxpgs)"
    ADX_OUT=$(PGPASSWORD=$(adx_conn_value "$adx_conn" password) PGSSLMODE=$(adx_conn_value "$adx_conn" sslmode) \
        "${EXE_PSQL:-psql}" -X -q -t -A -v ON_ERROR_STOP=1 -h "$(adx_conn_value "$adx_conn" host)" \
        -p "$(adx_conn_value "$adx_conn" port)" -d "$(adx_conn_value "$adx_conn" base)" \
        -U "$(adx_conn_value "$adx_conn" login)" -c "SET client_min_messages = warning" "$@" 2>&1) || adx_fail "$ADX_OUT"
}

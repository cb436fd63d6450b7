# Sourced from the project's root (`. stubs/up.sh`): starts this machine's PostgreSQL with the program's table and
# the insurance registry's stand-in (stubs/insurance_registry.py), and exports JCORE_CONNECTION and INSURANCE_API_URL.
command -v pg_lsclusters >/dev/null || { apt-get update && apt-get install -y postgresql; }
# A server that was killed leaves its socket's lock file behind, and a process that now has its PID blocks the start.
pg_lsclusters -h | grep -q ' online ' || rm -f /var/run/postgresql/.s.PGSQL.*.lock
service postgresql start
runuser -u postgres -- psql -qc "ALTER USER postgres PASSWORD 'postgres'"
runuser -u postgres -- psql -tAc "SELECT 1 FROM pg_database WHERE datname = 'insurance'" | grep -q 1 \
    || runuser -u postgres -- createdb insurance
runuser -u postgres -- psql -q -d insurance -c 'SET client_min_messages = warning' -f - < src/BusinessLayer/BPMT_TRANS_HDR.sql
export JCORE_CONNECTION="Host=127.0.0.1;Username=postgres;Password=postgres;Database=insurance"

registry_answers() { (exec 3<>/dev/tcp/127.0.0.1/8642) 2>/dev/null; }
registry_answers || {
    (setsid python3 stubs/insurance_registry.py stubs/records.json 8642 >/dev/null 2>&1 </dev/null &)
    until registry_answers; do sleep 0.2; done
}
export INSURANCE_API_URL="http://127.0.0.1:8642/pages/api.php?key=stand-in"

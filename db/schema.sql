-- PRINOVIO Connect: the tables PRINOVIO Connect Vantage reads.
-- Passwords are checked by the server with pgcrypto's crypt(), so their hashes never leave it.

CREATE EXTENSION IF NOT EXISTS pgcrypto;

CREATE TABLE IF NOT EXISTS kiosk_accounts (
    username        text    PRIMARY KEY,
    password_hash   text    NOT NULL,                 -- crypt(password, gen_salt('bf'))
    site_location   text,
    dashboard_path  text    NOT NULL,                 -- on the PRINOVIO Connect website
    kiosk_enabled   boolean NOT NULL DEFAULT true     -- licensed to run a kiosk screen
);

-- Usernames are matched whatever their case, so no two may differ only by it.
CREATE UNIQUE INDEX IF NOT EXISTS kiosk_accounts_username_ci ON kiosk_accounts (lower(username));

CREATE TABLE IF NOT EXISTS energy_readings (
    username  text             NOT NULL REFERENCES kiosk_accounts (username) ON DELETE CASCADE,
    read_at   timestamptz      NOT NULL,
    grid_kw   double precision,                       -- negative while exporting
    solar_kw  double precision,
    PRIMARY KEY (username, read_at)
);

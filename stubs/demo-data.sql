-- STAND-IN: demo accounts and readings in place of the data the PRINOVIO Connect platform holds.
-- Load after db/schema.sql. Today's readings are made relative to now(), so the graph always
-- has a day to show; loading again replaces them.

INSERT INTO kiosk_accounts (username, password_hash, site_location, dashboard_path, kiosk_enabled) VALUES
    ('Demo.Site',  crypt('demo-password', gen_salt('bf')), 'Demo Solar Farm', '/Dashboard.aspx', true),
    ('Demo.Office', crypt('demo-password', gen_salt('bf')), 'Demo Head Office', '/Dashboard.aspx', false)
ON CONFLICT (username) DO UPDATE SET
    password_hash = EXCLUDED.password_hash,
    site_location = EXCLUDED.site_location,
    dashboard_path = EXCLUDED.dashboard_path,
    kiosk_enabled = EXCLUDED.kiosk_enabled;

DELETE FROM energy_readings WHERE username = 'Demo.Site';

-- Every five minutes from midnight until now: a solar bell between 06:00 and 20:00 and a site
-- load around 40 kW, the grid making up the difference (negative when solar exceeds the load).
-- The meter missed half an hour at 10:00, and the solar inverter a quarter of an hour at 14:00.
INSERT INTO energy_readings (username, read_at, grid_kw, solar_kw)
SELECT 'Demo.Site', t,
       CASE WHEN h >= 10 AND h < 10.5 THEN NULL ELSE round((load - solar)::numeric, 2) END,
       CASE WHEN h >= 14 AND h < 14.25 THEN NULL ELSE round(solar::numeric, 2) END
FROM (
    SELECT t, h,
           GREATEST(0, 62 * sin(pi() * (h - 6) / 14)) * (h BETWEEN 6 AND 20)::int AS solar,
           40 + 8 * sin(pi() * h / 6) AS load
    FROM (
        SELECT t, extract(epoch FROM t - date_trunc('day', now())) / 3600 AS h
        FROM generate_series(date_trunc('day', now()), now(), interval '5 minutes') AS t
    ) AS times
) AS readings;

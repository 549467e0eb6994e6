/*
 * Turns one EnergyDay into a complete HTML page for an embedded browser view. Build rounds the
 * day's totals and readings, packs them into a dictionary, serializes that to JSON and splices it,
 * along with the build time, into the Template's placeholders; BuildPoints and Round feed that
 * dictionary. Inside the page, the script reads DATA to fill the header and tiles, draws an SVG
 * chart at the plot's pixel size, and redraws it 120 ms after the last resize. Animation waits for
 * the host: the page posts a ready message, then starts only when vantageReveal is called or four
 * seconds have passed.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.Script.Serialization;
using connect_kiosk.Backend;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// Builds the Today's Energy scene: a stat dashboard over a full-day infographic.
    ///
    /// The scene is a single self-contained HTML document rather than a WinForms surface so the
    /// curves can be drawn to the panel's real pixel size. Drawing to the pixel grid keeps
    /// every line and letter sharp, which is what makes the room-sized panel legible.
    /// </summary>
    internal static class GraphPage
    {
        /// <summary>
        /// Build fills two placeholders here: __DATA__ takes a bare JSON object, and __GENERATED__
        /// sits inside quotes. For the y-axis, a day peaking at 23 kW with no negative readings
        /// gives step niceStep(23/4 = 5.75) = 5 and top ceil(24.38/5)*5 = 25. Bottom stays 0 unless
        /// the lowest reading is below -2% of top, so a -3 kW reading gives step niceStep(6.5) = 5
        /// and bottom -5. The fmt function keeps 0, 1 or 2 decimals for magnitudes of at least 100,
        /// at least 10, or less, so 12.34 shows as 12.3. As a verbatim string, its inner double
        /// quotes are doubled.
        /// </summary>
        private const string Template = @"<!doctype html>
<html lang='en'>
<head>
<meta charset='utf-8' />
<meta name='viewport' content='width=device-width, initial-scale=1' />
<title>Today's Energy</title>
<style>
  :root {
    --bg: #f6f8fc;
    --card: #ffffff;
    --line: #e6eaf2;
    --ink: #0f172a;
    --ink-2: #5b6477;
    --ink-3: #94a3b8;
    --grid: #2563eb;
    --solar: #d97706;
    --shadow: 0 18px 46px rgba(15,23,42,.08);
    --r: 18px;
  }

  * { box-sizing: border-box; }
  html, body { height: 100%; }
  body {
    margin: 0;
    color: var(--ink);
    font-family: 'Inter', 'Segoe UI Variable Text', 'Segoe UI', Roboto, Arial, sans-serif;
    background:
      radial-gradient(900px 500px at 0% 0%, rgba(37,99,235,.10), transparent 55%),
      radial-gradient(900px 500px at 100% 0%, rgba(217,119,6,.09), transparent 55%),
      linear-gradient(180deg, var(--bg), #ffffff);
    overflow: hidden;
  }

  .page {
    height: 100%;
    display: flex;
    flex-direction: column;
    gap: 16px;
    padding: 20px clamp(20px, 2.4vw, 44px) 18px;
  }

  /* ---------- header ---------- */
  .head { display: flex; align-items: center; gap: 18px; flex: 0 0 auto; }
  .head h1 {
    margin: 0;
    font-size: clamp(22px, 2.1vw, 34px);
    font-weight: 900;
    letter-spacing: -.01em;
  }
  .head .sub {
    margin-top: 3px;
    color: var(--ink-2);
    font-size: clamp(12px, 1.05vw, 16px);
    font-weight: 600;
  }
  .ribbon { display: flex; gap: 4px; }
  .ribbon i {
    display: block; width: 7px; height: 26px; border-radius: 4px;
    transform: skewX(-20deg);
  }
  body.revealed .ribbon i { animation: ribbon .7s cubic-bezier(.2,.75,.25,1) backwards; }
  .ribbon i:nth-child(1){ background:#2b6cb0; animation-delay:.05s }
  .ribbon i:nth-child(2){ background:#f6a01a; animation-delay:.10s }
  .ribbon i:nth-child(3){ background:#e03127; animation-delay:.15s }
  .ribbon i:nth-child(4){ background:#f4d03f; animation-delay:.20s }
  .ribbon i:nth-child(5){ background:#00a651; animation-delay:.25s }
  @keyframes ribbon { from { transform: skewX(-20deg) scaleY(0); opacity: 0 } }

  .spacer { flex: 1; }
  .stamp {
    display: flex; align-items: center; gap: 9px;
    padding: 8px 16px; border-radius: 999px;
    background: rgba(255,255,255,.75);
    border: 1px solid var(--line);
    color: var(--ink-2); font-weight: 700; font-size: clamp(11px, .95vw, 14px);
  }
  .dot { width: 9px; height: 9px; border-radius: 50%; background: #16a34a; }
  .dot::after {
    content:''; display:block; width:9px; height:9px; border-radius:50%;
    background:#16a34a; animation: ping 2.2s ease-out infinite;
  }
  @keyframes ping { 0%{transform:scale(1);opacity:.7} 70%{transform:scale(2.6);opacity:0} 100%{opacity:0} }

  /* ---------- stat tiles ---------- */
  .tiles { display: grid; grid-template-columns: repeat(4, 1fr); gap: 14px; flex: 0 0 auto; }
  /* The page is built while its view is still hidden, so nothing animates until the host
     reveals it - otherwise the entrance would play to an empty screen and the viewer would
     only ever see the end state. */
  .tile {
    background: var(--card);
    border: 1px solid var(--line);
    border-radius: var(--r);
    box-shadow: var(--shadow);
    padding: 14px clamp(14px, 1.2vw, 22px) 16px;
    position: relative; overflow: hidden;
    opacity: 0;
  }
  body.revealed .tile { animation: rise .65s cubic-bezier(.2,.75,.25,1) forwards; }
  .tile:nth-child(1){ animation-delay:.05s } .tile:nth-child(2){ animation-delay:.12s }
  .tile:nth-child(3){ animation-delay:.19s } .tile:nth-child(4){ animation-delay:.26s }
  @keyframes rise { from { opacity: 0; transform: translateY(14px) } to { opacity: 1; transform: none } }

  .tile::before {
    content: ''; position: absolute; left: 0; top: 0; bottom: 0; width: 4px;
    background: var(--accent, var(--ink-3));
  }
  .tile .label {
    font-size: clamp(10px, .8vw, 13px); font-weight: 800; letter-spacing: .08em;
    text-transform: uppercase; color: var(--ink-3);
  }
  .tile .value {
    margin-top: 6px; font-size: clamp(26px, 2.6vw, 46px); font-weight: 900;
    line-height: 1; letter-spacing: -.02em; font-variant-numeric: tabular-nums;
  }
  .tile .unit { font-size: .42em; font-weight: 800; color: var(--ink-3); margin-left: 5px; }
  .tile .foot { margin-top: 7px; font-size: clamp(11px, .9vw, 14px); color: var(--ink-2); font-weight: 600; }

  /* Share tile gets a meter on the same hue as its value. */
  .meter { margin-top: 10px; height: 7px; border-radius: 99px; background: #eef1f7; overflow: hidden; }
  .meter i { display: block; height: 100%; width: 0; border-radius: 99px; background: var(--solar);
             transition: width 1.1s cubic-bezier(.2,.75,.25,1) .35s; }

  /* ---------- chart ---------- */
  .chart {
    flex: 1 1 auto; min-height: 0;
    background: var(--card);
    border: 1px solid var(--line);
    border-radius: var(--r);
    box-shadow: var(--shadow);
    padding: 16px clamp(16px, 1.4vw, 26px) 12px;
    display: flex; flex-direction: column;
    opacity: 0;
  }
  body.revealed .chart { animation: rise .7s cubic-bezier(.2,.75,.25,1) .3s forwards; }
  .chart-head { display: flex; align-items: baseline; gap: 18px; flex: 0 0 auto; }
  .chart-head h2 { margin: 0; font-size: clamp(15px, 1.25vw, 21px); font-weight: 900; }
  .legend { display: flex; gap: 18px; margin-left: auto; }
  .legend span { display: flex; align-items: center; gap: 8px; font-size: clamp(12px, 1vw, 16px);
                 font-weight: 800; color: var(--ink-2); }
  .swatch { width: 14px; height: 4px; border-radius: 99px; }

  #plot { flex: 1 1 auto; min-height: 0; position: relative; }
  #plot svg { display: block; width: 100%; height: 100%; }

  .axis { stroke: var(--line); stroke-width: 1; }
  .axis-text { fill: var(--ink-3); font-size: 13px; font-weight: 700; font-variant-numeric: tabular-nums; }
  .series { fill: none; stroke-width: 2.5; stroke-linecap: round; stroke-linejoin: round; }
  .series.draw { stroke-dasharray: var(--len); stroke-dashoffset: var(--len); }
  body.revealed .series.draw { animation: draw 1.4s cubic-bezier(.25,.7,.3,1) forwards; }
  @keyframes draw { to { stroke-dashoffset: 0 } }
  .area { opacity: 0; }
  body.revealed .area { animation: fadein .9s ease-out 1.05s forwards; }
  @keyframes fadein { to { opacity: 1 } }
  .endcap { opacity: 0; }
  body.revealed .endcap { animation: fadein .5s ease-out 1.5s forwards; }
  .endlabel { font-size: 15px; font-weight: 900; }

  .empty {
    flex: 1; display: flex; flex-direction: column; align-items: center; justify-content: center;
    gap: 10px; color: var(--ink-3);
  }
  .empty strong { font-size: clamp(18px, 1.6vw, 26px); color: var(--ink-2); }
</style>
</head>
<body>
  <div class='page'>
    <div class='head'>
      <div class='ribbon'><i></i><i></i><i></i><i></i><i></i></div>
      <div>
        <h1>Today&rsquo;s Energy</h1>
        <div class='sub' id='sub'></div>
      </div>
      <div class='spacer'></div>
      <div class='stamp'><span class='dot'></span><span id='stamp'></span></div>
    </div>

    <div class='tiles'>
      <div class='tile' style='--accent: var(--solar)'>
        <div class='label'>Solar generated</div>
        <div class='value'><span data-count='solarKwh'>0</span><span class='unit'>kWh</span></div>
        <div class='foot' id='solarFoot'></div>
      </div>
      <div class='tile' style='--accent: var(--grid)'>
        <div class='label'>Grid imported</div>
        <div class='value'><span data-count='gridImportKwh'>0</span><span class='unit'>kWh</span></div>
        <div class='foot' id='gridFoot'></div>
      </div>
      <div class='tile' style='--accent: var(--solar)'>
        <div class='label'>Solar share</div>
        <div class='value'><span data-count='solarShare'>0</span><span class='unit'>%</span></div>
        <div class='meter'><i id='shareBar'></i></div>
      </div>
      <div class='tile' style='--accent: var(--ink-3)'>
        <div class='label'>Right now</div>
        <div class='value'><span data-count='latestSolarKw'>0</span><span class='unit'>kW solar</span></div>
        <div class='foot' id='nowFoot'></div>
      </div>
    </div>

    <div class='chart'>
      <div class='chart-head'>
        <h2>Grid draw vs solar generation</h2>
        <div class='legend'>
          <span><i class='swatch' style='background: var(--solar)'></i>Solar</span>
          <span><i class='swatch' style='background: var(--grid)'></i>Grid</span>
        </div>
      </div>
      <div id='plot'></div>
    </div>
  </div>

<script>
'use strict';
var DATA = __DATA__;
var GENERATED = '__GENERATED__';

var GRID_COLOR = '#2563eb';
var SOLAR_COLOR = '#d97706';

// True only for the first paint; a redraw after a resize lands in the final state rather than
// replaying the entrance.
var animate = true;

document.getElementById('sub').textContent = DATA.site + '  ·  ' + DATA.dateLong;
document.getElementById('stamp').textContent = 'Updated ' + GENERATED;

document.getElementById('solarFoot').textContent = 'Peak ' + fmt(DATA.peakSolarKw) + ' kW';
document.getElementById('gridFoot').textContent =
  DATA.gridExportKwh > 0.05 ? fmt(DATA.gridExportKwh) + ' kWh exported' : 'Peak ' + fmt(DATA.peakGridKw) + ' kW';
document.getElementById('nowFoot').textContent = fmt(DATA.latestGridKw) + ' kW from grid';

function fmt(v) {
  if (v == null || isNaN(v)) return '--';
  var a = Math.abs(v);
  return a >= 100 ? v.toFixed(0) : a >= 10 ? v.toFixed(1) : v.toFixed(2);
}

// Count the headline numbers up rather than snapping them in. Short and eased, so it reads as
// the page settling rather than as a gimmick.
function countUp() {
  var els = document.querySelectorAll('[data-count]');
  for (var i = 0; i < els.length; i++) {
    (function (el) {
      var target = Number(DATA[el.getAttribute('data-count')]) || 0;
      var start = performance.now();
      var dur = 900;
      function step(now) {
        var t = Math.min(1, (now - start) / dur);
        var eased = 1 - Math.pow(1 - t, 3);
        el.textContent = fmt(target * eased);
        if (t < 1) requestAnimationFrame(step);
      }
      requestAnimationFrame(step);
    })(els[i]);
  }
  var bar = document.getElementById('shareBar');
  if (bar) bar.style.width = Math.max(0, Math.min(100, DATA.solarShare)) + '%';
}

// ---------- chart ----------
// Drawn at real pixel size and redrawn on resize, so strokes and type stay exact rather than
// being scaled up by a viewBox on a 4K panel.
function draw() {
  var host = document.getElementById('plot');
  host.innerHTML = '';

  var pts = DATA.points || [];
  if (!DATA.hasData || pts.length === 0) {
    host.innerHTML = ""<div class='empty'><strong>No readings yet today</strong>"" +
                     ""<div>The chart fills in as the site reports.</div></div>"";
    return;
  }

  var W = host.clientWidth, H = host.clientHeight;
  if (W < 50 || H < 50) return;

  var padL = 64, padR = 96, padT = 18, padB = 34;
  var plotW = W - padL - padR, plotH = H - padT - padB;

  // One shared y-scale: both series are kW, so they belong on the same axis.
  var maxV = 0, minV = 0;
  for (var i = 0; i < pts.length; i++) {
    if (pts[i].g != null) { maxV = Math.max(maxV, pts[i].g); minV = Math.min(minV, pts[i].g); }
    if (pts[i].s != null) { maxV = Math.max(maxV, pts[i].s); minV = Math.min(minV, pts[i].s); }
  }
  if (maxV <= 0) maxV = 1;

  // Pick the tick step first, then round the axis to it. Rounding the maximum on its own is
  // what leaves a chart topping out at 50 when the day peaked at 23.
  var step = niceStep((maxV - Math.min(0, minV)) / 4);
  var top = Math.ceil((maxV * 1.06) / step) * step;

  // Only give room below zero when there is real export to show, rather than dropping a whole
  // step for a reading that is a rounding error away from nothing.
  var bottom = minV < -0.02 * top ? Math.floor(minV / step) * step : 0;

  var x = function (m) { return padL + (m / 1440) * plotW; };
  var y = function (v) { return padT + plotH - ((v - bottom) / (top - bottom)) * plotH; };

  var ns = 'http://www.w3.org/2000/svg';
  var svg = document.createElementNS(ns, 'svg');
  svg.setAttribute('width', W); svg.setAttribute('height', H);

  var defs = document.createElementNS(ns, 'defs');
  defs.appendChild(gradient(ns, 'gSolar', SOLAR_COLOR, .30));
  defs.appendChild(gradient(ns, 'gGrid', GRID_COLOR, .22));
  svg.appendChild(defs);

  // Recessive gridlines and axis labels - context, not content.
  for (var v = bottom; v <= top + step * 0.001; v += step) {
    var gy = y(v);
    line(ns, svg, padL, gy, W - padR, gy, 'axis');
    text(ns, svg, padL - 12, gy + 4, axisFmt(v, step), 'axis-text', 'end');
  }
  for (var h = 0; h <= 24; h += 3) {
    var gx = x(h * 60);
    if (h > 0 && h < 24) line(ns, svg, gx, padT, gx, padT + plotH, 'axis');
    text(ns, svg, gx, padT + plotH + 22, (h < 10 ? '0' : '') + h + ':00', 'axis-text', 'middle');
  }
  if (bottom < 0) {
    var zero = document.createElementNS(ns, 'line');
    zero.setAttribute('x1', padL); zero.setAttribute('x2', W - padR);
    zero.setAttribute('y1', y(0)); zero.setAttribute('y2', y(0));
    zero.setAttribute('stroke', '#cbd5e1'); zero.setAttribute('stroke-width', '1.5');
    svg.appendChild(zero);
  }

  series(ns, svg, pts, 's', SOLAR_COLOR, 'url(#gSolar)', x, y, bottom, 'Solar', 0);
  series(ns, svg, pts, 'g', GRID_COLOR, 'url(#gGrid)', x, y, bottom, 'Grid', 1);

  host.appendChild(svg);
}

function series(ns, svg, pts, key, color, fill, x, y, bottom, name, idx) {
  var segs = [], cur = [];
  for (var i = 0; i < pts.length; i++) {
    if (pts[i][key] == null) { if (cur.length) { segs.push(cur); cur = []; } continue; }
    cur.push(pts[i]);
  }
  if (cur.length) segs.push(cur);
  if (!segs.length) return;

  for (var s = 0; s < segs.length; s++) {
    var seg = segs[s];
    if (seg.length < 2) continue;

    var d = '', a = '';
    for (var j = 0; j < seg.length; j++) {
      d += (j ? 'L' : 'M') + x(seg[j].m).toFixed(1) + ' ' + y(seg[j][key]).toFixed(1) + ' ';
    }
    a = d + 'L' + x(seg[seg.length - 1].m).toFixed(1) + ' ' + y(bottom).toFixed(1) +
        ' L' + x(seg[0].m).toFixed(1) + ' ' + y(bottom).toFixed(1) + ' Z';

    var area = document.createElementNS(ns, 'path');
    area.setAttribute('d', a); area.setAttribute('fill', fill);
    area.setAttribute('class', animate ? 'area' : '');
    svg.appendChild(area);

    var path = document.createElementNS(ns, 'path');
    path.setAttribute('d', d); path.setAttribute('stroke', color);
    path.setAttribute('class', animate ? 'series draw' : 'series');
    svg.appendChild(path);

    if (animate) {
      var len = path.getTotalLength ? path.getTotalLength() : 0;
      path.style.setProperty('--len', len);
      path.style.animationDelay = (0.35 + idx * 0.12) + 's';
    }
  }

  // Direct label at the end of the line: identity never rests on colour alone.
  var last = segs[segs.length - 1];
  var p = last[last.length - 1];
  var cx = x(p.m), cy = y(p[key]);

  var ring = document.createElementNS(ns, 'circle');
  ring.setAttribute('cx', cx); ring.setAttribute('cy', cy); ring.setAttribute('r', 5);
  ring.setAttribute('fill', color); ring.setAttribute('stroke', '#fff'); ring.setAttribute('stroke-width', '2');
  ring.setAttribute('class', animate ? 'endcap' : '');
  svg.appendChild(ring);

  var label = text(ns, svg, cx + 12, cy + 5, name + '  ' + fmt(p[key]) + ' kW',
                   animate ? 'endlabel endcap' : 'endlabel', 'start');
  label.setAttribute('fill', color);
}

function gradient(ns, id, color, alpha) {
  var g = document.createElementNS(ns, 'linearGradient');
  g.setAttribute('id', id); g.setAttribute('x1', '0'); g.setAttribute('y1', '0');
  g.setAttribute('x2', '0'); g.setAttribute('y2', '1');
  var a = document.createElementNS(ns, 'stop');
  a.setAttribute('offset', '0%'); a.setAttribute('stop-color', color); a.setAttribute('stop-opacity', alpha);
  var b = document.createElementNS(ns, 'stop');
  b.setAttribute('offset', '100%'); b.setAttribute('stop-color', color); b.setAttribute('stop-opacity', '0');
  g.appendChild(a); g.appendChild(b);
  return g;
}

function line(ns, svg, x1, y1, x2, y2, cls) {
  var el = document.createElementNS(ns, 'line');
  el.setAttribute('x1', x1); el.setAttribute('y1', y1);
  el.setAttribute('x2', x2); el.setAttribute('y2', y2);
  el.setAttribute('class', cls);
  svg.appendChild(el);
  return el;
}

function text(ns, svg, x, y, str, cls, anchor) {
  var el = document.createElementNS(ns, 'text');
  el.setAttribute('x', x); el.setAttribute('y', y);
  el.setAttribute('class', cls); el.setAttribute('text-anchor', anchor);
  el.textContent = str;
  svg.appendChild(el);
  return el;
}

// Largest round-number step no bigger than v, so the axis lands on 5s and 10s rather than on
// whatever the data happened to peak at.
function niceStep(v) {
  if (!(v > 0)) return 1;
  var mag = Math.pow(10, Math.floor(Math.log(v) / Math.LN10));
  var n = v / mag;
  var step = n >= 5 ? 5 : n >= 2.5 ? 2.5 : n >= 2 ? 2 : n >= 1 ? 1 : 0.5;
  return step * mag;
}

// Axis labels carry only as many decimals as the step actually needs.
function axisFmt(v, step) {
  if (Math.abs(v) < 1e-9) return '0';
  var decimals = step >= 1 ? 0 : step >= 0.1 ? 1 : 2;
  return v.toFixed(decimals);
}

var resizeTimer = null;
window.addEventListener('resize', function () {
  clearTimeout(resizeTimer);
  resizeTimer = setTimeout(draw, 120);
});

draw();

// The host builds this page in a hidden view and only swaps it in once it says it is ready.
// requestAnimationFrame is no use for that handshake - a hidden WebView2 suspends rendering, so
// the callback never runs - hence a timer, which keeps ticking while hidden.
setTimeout(function () {
  try { window.chrome.webview.postMessage('vantage:graph-ready'); } catch (e) { }
}, 0);

// Called by the host once the page is actually on screen, so the entrance plays to a viewer
// rather than to a hidden buffer. The timeout is a safety net: if the call never arrives the
// page must still become visible rather than sit at opacity 0.
window.vantageReveal = function () {
  if (document.body.classList.contains('revealed')) return;
  document.body.classList.add('revealed');
  countUp();
  setTimeout(function () { animate = false; }, 2400);
};
setTimeout(window.vantageReveal, 4000);
</script>
</body>
</html>
";

        /// <summary>
        /// Returns the finished page for one day. The username is used only when the day has no
        /// usable site location, and a whitespace-only location counts as unusable. The date line
        /// uses the current culture's full weekday and month names, an unpadded day number and a
        /// four-digit year. Every tile value is rounded here, so the page only formats numbers and
        /// never rounds them itself. When HasData is false, the chart shows its empty-state
        /// message. The tiles still count up to whatever totals were supplied, so zero totals show
        /// as 0.00 rather than as blanks.
        /// </summary>
        public static string Build(EnergyDay day, string username)
        {
            // The page script reads each key by name, either as DATA.key or through a tile's
            // data-count attribute, so a renamed key fails silently: its tile would count to 0.00
            // and a foot line would read '--'. The gridExportKwh value chooses the grid tile's
            // foot text: above 0.05 kWh it shows the export, otherwise the grid peak, so an export
            // of 0.04 reads as a peak. The page clamps solarShare to 0–100 before using it as the
            // meter width, but the tile number itself is shown unclamped.
            var data = new Dictionary<string, object>
            {
                ["site"] = string.IsNullOrWhiteSpace(day.SiteLocation) ? username : day.SiteLocation,
                ["dateLong"] = day.Date.ToString("dddd d MMMM yyyy", CultureInfo.CurrentCulture),
                ["hasData"] = day.HasData,
                ["solarKwh"] = Round(day.SolarKwh),
                ["gridImportKwh"] = Round(day.GridImportKwh),
                ["gridExportKwh"] = Round(day.GridExportKwh),
                ["solarShare"] = Round(day.SolarSharePercent),
                ["peakSolarKw"] = Round(day.PeakSolarKw),
                ["peakGridKw"] = Round(day.PeakGridKw),
                ["latestSolarKw"] = Round(day.LatestSolarKw),
                ["latestGridKw"] = Round(day.LatestGridKw),
                ["points"] = BuildPoints(day)
            };

            // Serializes the dictionary into a JSON object literal. Nullable readings come out as
            // null, which the script's != null checks treat as gaps rather than zeros. The nested
            // point dictionaries become an array of objects with m, g and s members, and the chart
            // loops over that array as DATA.points.
            var json = new JavaScriptSerializer().Serialize(data);
            // The JSON is inserted unquoted at __DATA__, so it has to stand as a valid script
            // expression on its own. __GENERATED__ receives the local time of this Build call as
            // 24-hour hours and minutes, shown as 'Updated HH:mm'. That is the time the page was
            // built, not the time of the latest reading, and it stays fixed until Build runs again
            // and the host loads the new page.
            return Template
                .Replace("__DATA__", json)
                .Replace("__GENERATED__", DateTime.Now.ToString("HH:mm"));
        }

        /// <summary>
        /// Flattens the day's readings into the compact m, g, s shape the chart reads, one entry
        /// per reading, in the order day.Points yields them. The script neither sorts nor
        /// deduplicates entries, so this order is the order in which each line is drawn, and two
        /// readings within the same minute share one x position. Negative values pass through
        /// unchanged and can push the chart's axis below zero.
        /// </summary>
        private static List<Dictionary<string, object>> BuildPoints(EnergyDay day)
        {
            // Sized to the reading count up front, since exactly one entry is added per reading.
            var points = new List<Dictionary<string, object>>(day.Points.Count);
            // Every reading yields an entry, even one with neither value; both series then break
            // at that point. Each series' end label and dot sit on the last point of its final
            // unbroken run.
            foreach (var p in day.Points)
            {
                // m is whole minutes since midnight, truncated by the int cast, so a reading at
                // 13:45:50 gives 825. The script places it at m/1440 of the plot width, which puts
                // midnight on the left edge. A missing grid or solar value becomes null rather
                // than 0, so the line breaks there instead of dropping to the axis. A lone value
                // between two gaps is too short to draw as a line. The (object) cast gives the
                // conditional a type that null can share with a boxed double.
                points.Add(new Dictionary<string, object>
                {
                    ["m"] = (int)p.Time.TimeOfDay.TotalMinutes,
                    ["g"] = p.GridKw.HasValue ? (object)Round(p.GridKw.Value) : null,
                    ["s"] = p.SolarKw.HasValue ? (object)Round(p.SolarKw.Value) : null
                });
            }
            // An empty list is returned as is; the page then shows the empty-state chart even when
            // hasData is true, because it checks both conditions.
            return points;
        }

        /// <summary>
        /// Rounds every number that leaves this class to two decimals. This keeps the JSON short
        /// and matches the page's finest display precision, since fmt never shows more than two
        /// decimals. For example, a reading of 1.23456 kW is sent as 1.23.
        /// </summary>
        private static double Round(double value)
        {
            // With no MidpointRounding argument, Math.Round sends a value lying exactly halfway to
            // the even neighbour, so 0.125 becomes 0.12 while 0.375 becomes 0.38. Both of those
            // inputs are exact in binary, so they really do land on the midpoint.
            return Math.Round(value, 2);
        }
    }
}

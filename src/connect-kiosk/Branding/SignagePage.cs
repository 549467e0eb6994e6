/*
 * Produces a self-contained HTML slideshow page. Build keeps the enabled library items, turns them
 * and the signage settings into JSON, and puts that JSON in place of the __DATA__ placeholder, so
 * the page script reads it as CFG. In the page, the first item is prepared and
 * 'vantage:signage-ready' is posted once, either when that preparation settles or after 2.5
 * seconds. The host then calls vantageReveal, or a 4-second timer does, and playback starts.
 * Playback cycles through next, prepare, show and holdFor, crossfading between two layers. After
 * the first full pass the page posts 'vantage:signage-done' once and keeps looping. An empty list
 * posts 'done' right after reveal.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Script.Serialization;
using connect_kiosk.Backend;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// The local HTML page that plays the signage slideshow and reports back to the host over
    /// the WebView message channel.
    /// </summary>
    internal static class SignagePage
    {
        /// <summary>
        /// The page reads CFG.items[].src, video and seconds, and also fadeMs, fit, shuffle, muted,
        /// videoFull, showCaption and site. These must match the keys Build writes, because a
        /// renamed key arrives as undefined with no error. In this verbatim C# literal a doubled ""
        /// becomes one " in the page. Hold times are in seconds: an image or short-cut video stays
        /// Math.max(1, seconds), so 0 becomes 1. With videoFull on, a video advances on its 'ended'
        /// event, with a fallback after seconds + 600, for example 610 seconds for a 10-second
        /// item.
        /// </summary>
        private const string Template = @"<!doctype html>
<html lang='en'>
<head>
<meta charset='utf-8' />
<meta name='viewport' content='width=device-width, initial-scale=1' />
<title>Signage</title>
<style>
  * { box-sizing: border-box; }
  html, body { height: 100%; }
  body {
    margin: 0;
    background: #05070d;
    overflow: hidden;
    font-family: 'Inter', 'Segoe UI Variable Text', 'Segoe UI', Roboto, Arial, sans-serif;
    color: #fff;
  }

  /* Two stacked layers: the next item is decoded and positioned underneath, then faded up.
     Swapping a single element's src would flash the background between items. */
  .layer {
    position: absolute; inset: 0;
    opacity: 0;
    transition: opacity var(--fade, 900ms) ease-in-out;
    will-change: opacity;
  }
  .layer.on { opacity: 1; }

  .layer img, .layer video {
    width: 100%; height: 100%;
    object-fit: var(--fit, cover);
    display: block;
    background: #05070d;
  }

  /* A soft vignette keeps white images from glaring on a wall at night and gives the caption
     something to sit on. */
  .vignette {
    position: absolute; inset: 0; pointer-events: none;
    background: radial-gradient(120% 90% at 50% 45%, transparent 55%, rgba(0,0,0,.35) 100%);
  }

  .caption {
    position: absolute; left: 0; right: 0; bottom: 0;
    display: flex; align-items: center; gap: 18px;
    padding: 26px clamp(24px, 3vw, 54px);
    background: linear-gradient(180deg, transparent, rgba(0,0,0,.55));
    pointer-events: none;
  }
  .caption .ribbon { display: flex; gap: 4px; }
  .caption .ribbon i {
    display: block; width: 6px; height: 22px; border-radius: 3px; transform: skewX(-20deg);
  }
  .caption .site {
    font-size: clamp(16px, 1.5vw, 24px); font-weight: 800; letter-spacing: .01em;
    text-shadow: 0 2px 14px rgba(0,0,0,.6);
  }
  .caption .spacer { flex: 1; }
  .caption .clock {
    font-size: clamp(16px, 1.5vw, 24px); font-weight: 800; font-variant-numeric: tabular-nums;
    text-shadow: 0 2px 14px rgba(0,0,0,.6);
  }

  .empty {
    position: absolute; inset: 0;
    display: flex; flex-direction: column; align-items: center; justify-content: center; gap: 12px;
    color: #94a3b8; text-align: center; padding: 40px;
  }
  .empty strong { font-size: clamp(20px, 2vw, 32px); color: #e8eef9; font-weight: 800; }
</style>
</head>
<body>
  <div id='a' class='layer'></div>
  <div id='b' class='layer'></div>
  <div class='vignette'></div>
  <div class='caption' id='caption' style='display:none'>
    <span class='ribbon'>
      <i style='background:#2b6cb0'></i><i style='background:#f6a01a'></i><i style='background:#e03127'></i>
      <i style='background:#f4d03f'></i><i style='background:#00a651'></i>
    </span>
    <span class='site' id='site'></span>
    <span class='spacer'></span>
    <span class='clock' id='clock'></span>
  </div>

<script>
'use strict';
var CFG = __DATA__;

document.documentElement.style.setProperty('--fade', CFG.fadeMs + 'ms');
document.documentElement.style.setProperty('--fit', CFG.fit);

var layers = [document.getElementById('a'), document.getElementById('b')];
var front = 0;
var order = [];
var pos = 0;
var passDone = false;
var timer = null;

if (CFG.showCaption && CFG.site) {
  document.getElementById('caption').style.display = 'flex';
  document.getElementById('site').textContent = CFG.site;
  tickClock();
  setInterval(tickClock, 10000);
}

function tickClock() {
  var d = new Date();
  document.getElementById('clock').textContent =
    ('0' + d.getHours()).slice(-2) + ':' + ('0' + d.getMinutes()).slice(-2);
}

function buildOrder() {
  order = CFG.items.map(function (_, i) { return i; });
  if (CFG.shuffle) {
    for (var i = order.length - 1; i > 0; i--) {
      var j = Math.floor(Math.random() * (i + 1));
      var t = order[i]; order[i] = order[j]; order[j] = t;
    }
  }
}

/// Builds the element for an item and resolves once it can be shown without a stutter -
/// decoded for an image, enough buffered for a video.
function prepare(item) {
  return new Promise(function (resolve) {
    var settled = false;
    function done(el) { if (!settled) { settled = true; resolve(el); } }

    if (item.video) {
      var v = document.createElement('video');
      v.src = item.src;
      v.muted = CFG.muted;
      v.autoplay = false;
      v.playsInline = true;
      v.preload = 'auto';
      v.addEventListener('canplaythrough', function () { done(v); }, { once: true });
      v.addEventListener('error', function () { done(null); }, { once: true });
      setTimeout(function () { done(v); }, 8000);   // don't stall the wall on one bad file
    } else {
      var img = new Image();
      img.src = item.src;
      if (img.decode) {
        // decode() can also refuse a large photo that still shows, so only an image that never loaded is skipped.
        img.decode().then(function () { done(img); }).catch(function () { done(img.naturalWidth > 0 ? img : null); });
      } else {
        img.onload = function () { done(img); };
        img.onerror = function () { done(null); };
      }
      setTimeout(function () { done(img); }, 8000);
    }
  });
}

function show(el, item) {
  var back = layers[1 - front];
  back.innerHTML = '';
  back.appendChild(el);

  // Force a reflow so the browser treats the opacity change as a transition, not a jump.
  void back.offsetWidth;

  back.classList.add('on');
  // The layer going out keeps its element until it is reused, so a video there is stopped now.
  var leaving = layers[front].querySelector('video');
  if (leaving) leaving.pause();
  layers[front].classList.remove('on');
  front = 1 - front;

  if (item.video) {
    try { el.currentTime = 0; el.play(); } catch (e) { }
  }
}

function holdFor(el, item) {
  if (item.video && CFG.videoFull) {
    // Let the video decide: its own end is the cue, with a fallback in case it never fires.
    var fallback = setTimeout(next, (item.seconds + 600) * 1000);
    el.addEventListener('ended', function () { clearTimeout(fallback); next(); }, { once: true });
    return;
  }
  timer = setTimeout(next, Math.max(1, item.seconds) * 1000);
}

function next() {
  clearTimeout(timer);

  if (pos >= order.length) {
    // One full pass complete - hand control back to the kiosk.
    if (!passDone) {
      passDone = true;
      try { window.chrome.webview.postMessage('vantage:signage-done'); } catch (e) { }
    }
    // Keep playing regardless: if the host chooses to leave signage up, it must not freeze.
    pos = 0;
    buildOrder();
  }

  var item = CFG.items[order[pos]];
  pos++;

  prepare(item).then(function (el) {
    if (!el) { next(); return; }        // unreadable file - skip it rather than show a gap
    show(el, item);
    holdFor(el, item);
  });
}

function start() {
  if (order.length === 0) buildOrder();

  if (!CFG.items || CFG.items.length === 0) {
    document.body.insertAdjacentHTML('beforeend',
      ""<div class='empty'><strong>No signage added yet</strong>"" +
      ""<div>Add photos or videos from the Settings screen on the sign-in window.</div></div>"");
    try { window.chrome.webview.postMessage('vantage:signage-done'); } catch (e) { }
    return;
  }

  next();
}

var readySent = false;
function signalReady() {
  if (readySent) return;
  readySent = true;
  setTimeout(function () {
    try { window.chrome.webview.postMessage('vantage:signage-ready'); } catch (e) { }
  }, 0);
}

// Preloaded like the graph: the host builds this page hidden, waits for ready, then reveals it.
// We try to decode the first item up front so the opening frame is already there - but we never
// let that hold the handshake up. A hidden view defers image decoding, and a large photo can
// take longer than the host is willing to wait; showing the page a moment early beats the
// kiosk deciding signage is broken and skipping it altogether.
if (CFG.items && CFG.items.length > 0) {
  buildOrder();
  prepare(CFG.items[order[0]]).then(signalReady);
  setTimeout(signalReady, 2500);
} else {
  signalReady();
}

// Called by the host once the page is actually on screen.
window.vantageReveal = function () {
  if (window.__started) return;
  window.__started = true;
  start();
};
setTimeout(window.vantageReveal, 4000);
</script>
</body>
</html>
";

        /// <summary>
        /// Renders the page for the enabled items of the library.
        /// </summary>
        public static string Build(SignageLibrary library, LocalSettings settings, string siteName)
        {
            // The library order is kept here, and any shuffling happens in the page. src is a
            // relative path, so files load from a media folder beside wherever the page itself is
            // served. A non-positive Seconds falls back to the global image time: an item with 0
            // and a setting of 8 plays for 8 seconds. A null Title becomes an empty string so the
            // JSON never carries null.
            var items = library.Items
                .Where(i => i.Enabled)
                .Select(i => new Dictionary<string, object>
                {
                    { "src", "media/" + i.File },
                    { "video", i.IsVideo },
                    { "seconds", i.Seconds > 0 ? i.Seconds : settings.SignageImageSeconds },
                    { "title", i.Title ?? "" }
                })
                .ToList();

            // Values are limited to what the page's CSS and script expect. A negative fade becomes
            // 0, giving a --fade of 0ms with no fade. Any fit other than exactly "contain"
            // (case-sensitive) becomes "cover", so object-fit never gets an invalid value. A null
            // site name becomes "", and because the page shows the caption only when showCaption
            // is true and site is non-empty, the caption then stays hidden.
            var data = new Dictionary<string, object>
            {
                { "items", items },
                { "fadeMs", System.Math.Max(0, settings.SignageFadeMs) },
                { "fit", settings.SignageFit == "contain" ? "contain" : "cover" },
                { "shuffle", settings.SignageShuffle },
                { "muted", settings.SignageMuted },
                { "videoFull", settings.SignageVideoFull },
                { "showCaption", settings.SignageShowCaption },
                { "site", siteName ?? "" }
            };

            // The serializer writes a JSON object with booleans as true/false and numbers
            // unquoted, which the page script evaluates directly as an object literal rather than
            // parsing a string.
            var json = new JavaScriptSerializer().Serialize(data);
            // Replace returns a new string and leaves Template unchanged, so Build can be called
            // again with different data. The template contains the placeholder only once, in "var
            // CFG = __DATA__;".
            return Template.Replace("__DATA__", json);
        }
    }
}

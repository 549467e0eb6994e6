/*
 * Builds one self-running JavaScript snippet that, run inside a dashboard page, adds a kiosk
 * stylesheet and sizes the power flow diagram so the page fits one screen with no scrollbar. The
 * Css text is encoded by JsString and bound to a variable named CSS, which the Bootstrap code's
 * addStyle reads. Bootstrap then calls apply (add style, mark page, size diagram) at DOM ready, on
 * window load and twice more on timers, and calls only sizeFlow on resize. The style element
 * carries a fixed id, so repeated apply calls add it only once.
 */
using System.Text;

namespace connect_kiosk.Branding
{
    /// <summary>
    /// Restyles the PRINOVIO dashboard for an unattended wall display.
    /// </summary>
    internal static class KioskSkin
    {
        // Runs inside the page: adds the kiosk stylesheet, marks pages that have a power flow
        // diagram and sizes the diagram to the screen.
        private const string Bootstrap = @"
  function addStyle() {
    if (document.getElementById('prinovio-vantage-skin')) return;
    var head = document.head || document.documentElement;
    if (!head) return;
    var style = document.createElement('style');
    style.id = 'prinovio-vantage-skin';
    style.textContent = CSS;
    head.appendChild(style);
  }

  // Every rule is scoped to this class, which is only set on pages that actually have a power
  // flow diagram. Other PRINOVIO dashboards (MasterMonitoringDash, RennoTro, the meter graphs)
  // are left exactly as the website renders them.
  function markPage() {
    if (document.querySelector('.flow-container') && document.querySelector('.dashboard-row')) {
      document.documentElement.classList.add('prinovio-vantage-flow');
    }
  }

  // The diagram keeps a fixed 1400x800 aspect, so the most screen it can fill is decided by
  // whichever runs out first: the width of the page column, or the height left over once
  // everything else on the page has been placed.
  //
  // Rather than guess at the header, the voltages strip and the footer - all of which change
  // height with the screen and with the data - collapse the diagram to nothing, measure where
  // the real content now ends, and hand the diagram whatever is left. The goal is a wall
  // display that fits on one screen with no scrollbar.
  function sizeFlow() {
    var flow = document.querySelector('.flow-container');
    var row = document.querySelector('.dashboard-row');
    if (!flow || !row) return;

    flow.style.width = '0px';

    var last = document.querySelector('.prinovio-footer') ||
               document.querySelector('.side-container') || row;
    var contentBottom = last.getBoundingClientRect().bottom + (window.scrollY || 0);
    var rowWidth = row.clientWidth;

    var reserve = 20;                             // container bottom margin + breathing room
    var available = window.innerHeight - contentBottom - reserve;
    var width = Math.min(rowWidth, available * 1400 / 800);

    flow.style.width = width > 320 ? Math.floor(width) + 'px' : '';
  }

  function apply() {
    addStyle();
    markPage();
    sizeFlow();
  }

  if (document.readyState === 'loading') {
    document.addEventListener('DOMContentLoaded', apply);
  } else {
    apply();
  }

  addStyle();                                     // before first paint where possible
  window.addEventListener('load', apply);
  window.addEventListener('resize', sizeFlow);

  // Images and web fonts land after DOMContentLoaded and shift the strip's height; a couple of
  // cheap re-measures settle it without polling forever.
  setTimeout(apply, 400);
  setTimeout(apply, 1500);
";

        // Kiosk/wide-screen tweaks only - NOT a PRINOVIO reskin.
        private const string Css = @"
/* ===== PRINOVIO Connect Vantage - kiosk presentation =====
   Scoped to html.prinovio-vantage-flow, which the script sets only on pages that have a power flow
   diagram. Everything else the kiosk opens renders exactly as the website does. */

/* Wall displays are wide; the web layout caps the column at 1320px. The tighter margins and
   gaps below are not cosmetic - with the page pinned to one screen, every pixel reclaimed
   here becomes 1.75 pixels of diagram width. */
.prinovio-vantage-flow main.container {
  width: min(2200px, 96%) !important;
  margin: 8px auto 12px !important;
  gap: 12px !important;
}

/* Footer stays, but trimmed: it is a credit line, not a panel. */
.prinovio-vantage-flow .prinovio-footer { margin-top: 0 !important; }
.prinovio-vantage-flow .prinovio-footer-inner { padding: 12px 24px !important; }

/* Operational KPIs: detail for a desk, clutter on a wall. */
.prinovio-vantage-flow main.container > section.card[aria-label='KPIs'] { display: none !important; }

/* Section navigation: a kiosk shows one view, and nothing should invite a passer-by to
   navigate away from it. */
.prinovio-vantage-flow nav.sectionbar { display: none !important; }

/* Everything below the power flow and the voltages strip. The footer stays. */
.prinovio-vantage-flow main.container > section.card.weather-card,
.prinovio-vantage-flow main.container > section.card.lora-card,
.prinovio-vantage-flow main.container > section.card[aria-label='Live graph'] { display: none !important; }

/* Power flow becomes the hero: stack the row so the diagram runs the full width. */
.prinovio-vantage-flow .dashboard-row {
  flex-direction: column !important;
  align-items: center !important;
  gap: 16px !important;
}
.prinovio-vantage-flow .flow-container {
  order: 1;
  max-width: none !important;
  /* Fallback only - the injected script measures and overrides this. 1.75 = 1400/800. */
  width: min(100%, calc((100vh - 320px) * 1.75));
  margin: 0 auto;
  border-radius: 20px !important;
}

/* Voltages, power factor and BESS power: their own strip beneath the diagram. */
.prinovio-vantage-flow .side-container {
  order: 2;
  width: 100% !important;
  min-width: 0 !important;
  flex-direction: row !important;
  flex-wrap: wrap;
  align-items: stretch;
  gap: 14px !important;
  padding: 16px 18px !important;
}
.prinovio-vantage-flow .side-container > .side-header {
  flex: 0 0 100%;
  margin-bottom: 0 !important;
  font-size: 18px !important;
}
.prinovio-vantage-flow .side-container > .info-block {
  flex: 1 1 260px;
  padding: 12px 16px 14px !important;
}

/* Lay each block's readings across rather than down. Three phases stacked vertically made
   the strip tall, and every pixel it takes is a pixel off the diagram above it. */
.prinovio-vantage-flow .side-container .info-rows {
  flex-direction: row !important;
  flex-wrap: wrap;
  gap: 8px 26px !important;
}
.prinovio-vantage-flow .side-container .info-row {
  flex: 1 1 88px;
  flex-direction: column;
  align-items: flex-start !important;
  justify-content: flex-start !important;
  gap: 1px;
}
.prinovio-vantage-flow .side-container .info-row span:first-child {
  font-size: 11px !important;
  letter-spacing: .06em;
  text-transform: uppercase;
}
.prinovio-vantage-flow .side-container .info-row span:last-child {
  font-size: 22px !important;
  line-height: 1.1;
}

/* Read from across a room, not from a desk. */
.prinovio-vantage-flow #powerflow-title { font-size: 22px !important; }
.prinovio-vantage-flow .info-block-title { font-size: 13px !important; margin-bottom: 8px !important; }

/* The badges are sized in px, so they would shrink against a much larger diagram.
   vmin ties them to the screen instead. */
.prinovio-vantage-flow .kw-badge {
  min-width: 8.5vmin !important;
  padding: 0.85vmin 1.2vmin !important;
  border-radius: 1.3vmin !important;
}
.prinovio-vantage-flow .kw-label { font-size: 1.25vmin !important; }
.prinovio-vantage-flow .kw-value { font-size: 2.5vmin !important; }
.prinovio-vantage-flow .kw-unit  { font-size: 1.25vmin !important; }
.prinovio-vantage-flow .soc-badge {
  min-width: 8vmin !important;
  border-left-width: 0.45vmin !important;
}
";

        /// <summary>
        /// Each read builds a new string. Wrapping the code in a function that calls itself keeps
        /// CSS, addStyle, sizeFlow and the rest local to that call, so they do not become globals
        /// on the dashboard page.
        /// </summary>
        public static string Script
        {
            get
            {
                // CSS must be assigned before the Bootstrap text. Bootstrap calls addStyle
                // synchronously, and because var is hoisted, an assignment placed after it would
                // leave CSS undefined at that moment, giving an empty style element.
                return "(function () {\n" +
                       "  var CSS = " + JsString(Css) + ";\n" +
                       Bootstrap +
                       "})();";
            }
        }

        /// <summary>Encodes text as a double-quoted JavaScript string literal.</summary>
        private static string JsString(string value)
        {
            // The extra 64 characters leave room for escape sequences, so a few escapes in a long
            // stylesheet fit without growing the buffer. The builder still grows if there are
            // more.
            var sb = new StringBuilder(value.Length + 64);
            // The opening quote makes the output a complete expression that can be pasted directly
            // after "var CSS = ".
            sb.Append('"');
            // Characters are handled one at a time, and only those that would end or break a
            // double-quoted JavaScript literal are changed. For example, x, a double quote, y and
            // a newline become the eight characters "x\"y\n" including the surrounding quotes.
            foreach (char c in value)
            {
                // Backslash must be handled as its own case. If it were left as is, a backslash
                // already in the CSS would combine with the next character into an unintended
                // escape.
                switch (c)
                {
                    // A single backslash becomes two, so the browser reads it back as one literal
                    // backslash.
                    case '\\': sb.Append("\\\\"); break;
                    // An unescaped double quote would close the literal early and turn the rest of
                    // the CSS into script.
                    case '"': sb.Append("\\\""); break;
                    // A JavaScript string literal cannot contain a raw line break, so each newline
                    // becomes the two-character escape \n. The CSS keeps its line structure once
                    // the browser decodes it.
                    case '\n': sb.Append("\\n"); break;
                    // Carriage returns are dropped rather than escaped. A verbatim literal in a
                    // source file saved with CRLF endings holds \r\n pairs, so this leaves one \n
                    // per line, and CSS does not depend on the \r.
                    case '\r': break;
                    // Everything else, including single quotes, tabs and non-ASCII text, is copied
                    // unchanged into the literal.
                    default: sb.Append(c); break;
                }
            }
            // The closing quote pairs with the one added before the loop. An empty input therefore
            // yields the two characters "".
            sb.Append('"');
            return sb.ToString();
        }
    }
}

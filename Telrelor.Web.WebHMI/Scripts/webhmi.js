// The dashboard page: opens the chosen dashboard, asks the server for what it pushes (the SignalR
// stand-in's queue, signalr/poll) and puts live values, states, configs and trend points into the page.
(function () {
    var area = document.getElementById("dashboard");
    if (!area) { return; }
    var source = area.dataset.source || "", current = null, connectionId = newId(), lastMessage = 0;
    var frames = { Seconds: 1e3, Minutes: 6e4, Hours: 36e5, Days: 864e5 };

    function newId() {
        return "xxxxxxxx-xxxx-4xxx-yxxx-xxxxxxxxxxxx".replace(/[xy]/g, function (c) {
            var r = Math.random() * 16 | 0;
            return (c === "x" ? r : (r & 3 | 8)).toString(16);
        });
    }
    function post(url, data, json) {
        return fetch(location.origin + url, {
            method: "POST", credentials: "same-origin",
            headers: { "Content-Type": json ? "application/json" : "application/x-www-form-urlencoded" },
            body: json ? JSON.stringify(data) : new URLSearchParams(data)
        });
    }
    function each(selector, fn) { Array.prototype.forEach.call(area.querySelectorAll(selector), fn); }

    function open(code) {
        post("/Dashboard/Dashboard", { SignalRId: connectionId, DashboardCode: code, Source: source,
            Width: area.clientWidth || 800, Height: Math.max(300, window.innerHeight - area.offsetTop - 10) }, true)
            .then(function (r) { return r.text(); })
            .then(function (html) { area.innerHTML = html; current = code; loadTrends(); });
    }

    var handlers = {
        updateValues: function (values) {
            values.forEach(function (v) {
                var id = v.DataPointId;
                each('[data-dp="' + id + '"]', function (el) {
                    if (el.classList.contains("dp-time")) {
                        var d = new Date(+v.value), text = [];
                        if (el.dataset.date === "True") { text.push(el.dataset.long === "True" ? d.toUTCString().substring(0, 16) : d.toISOString().substring(0, 10)); }
                        if (el.dataset.time === "True") { text.push(d.toISOString().substring(11, 19)); }
                        el.textContent = text.join(" ");
                        return;
                    }
                    el.textContent = (v.value || "").trim();
                    var box = el.closest(".datapoint") || el;
                    box.classList.toggle("alarm", v.IsInAlarm);
                    box.classList.toggle("warning", v.IsInWarning);
                    box.classList.toggle("error", v.IsInError);
                });
                each('[data-dp-alarm="' + id + '"]', function (el) { el.textContent = v.IsInAlarm || v.IsInError ? (v.AlarmMessage || v.AlertState) : ""; });
                each('[data-dp-state="' + id + '"]', function (el) { el.classList.toggle("on", v.Status); el.classList.toggle("off", !v.Status); });
                each('[data-dp-select="' + id + '"]', function (el) { el.value = (v.value || "").trim(); });
            });
        },
        updateConfigs: function (configs) {
            configs.forEach(function (c) {
                each('[data-dp-config="' + c.DataPointId + '"]', function (el) { el.textContent = c[el.dataset.field] || ""; });
            });
        },
        trendNavigatorData: function (trendId, points) {
            each('[data-trend="' + trendId + '"]', function (t) {
                t.navigator = (t.navigator || 0) + points.length;
                t.querySelector(".trend-range").dataset.navigator = t.navigator;
            });
        },
        trendLiveData: function (trends) {
            Object.keys(trends).forEach(function (trendId) {
                each('[data-trend="' + trendId + '"]', function (t) {
                    if (!t.series) { return; }
                    var lines = t.querySelectorAll("polyline");
                    Array.prototype.forEach.call(lines, function (line, i) {
                        (trends[trendId][line.dataset.channel] || []).forEach(function (p) {
                            t.series[i].push([p[0], p[4]]);
                            t.range[1] = Math.max(t.range[1], p[0]);
                        });
                    });
                    draw(t);
                });
            });
        }
    };

    function loadTrends() {
        each("[data-trend]", function (t) {
            var samples = Math.max(50, t.clientWidth | 0), trendId = t.dataset.trend;
            post("/Dashboard/GetTrendDataRange", { source: source, dashboardCode: current, trendId: trendId, noOfSamples: samples })
                .then(function (r) { return r.json(); })
                .then(function (range) {
                    var times = range.NavigatorData.map(function (p) { return p[0]; });
                    var last = Math.max.apply(null, times), frame = (+t.dataset.timeframe || 60) * (frames[t.dataset.units] || 6e4);
                    // a live log: the window reaches half a frame past its last point, so the points it gains come by trendLiveData
                    var end = range.IsLive ? last + frame / 2 : last;
                    var start = Math.max(Math.min.apply(null, times), end - frame);
                    return post("/Dashboard/GetTrendData", { source: source, dashboardCode: current, trendId: trendId,
                        unixStartTimeInMs: start, unixEndTimeInMs: end, noOfSamples: samples, textLogsGroupSize: 4, isOHLC: false })
                        .then(function (r) { return r.json(); })
                        .then(function (data) { t.series = data.ChannelData; t.range = [start, end]; draw(t); });
                });
        });
    }

    // one polyline a channel, scaled to the trend's area (its scale, or the data's own range)
    function draw(t) {
        Array.prototype.forEach.call(t.querySelectorAll("polyline"), function (line, i) {
            var points = (t.series[i] || []).filter(function (p) { return p[1] !== null; });
            var min = +line.dataset.min, max = +line.dataset.max;
            if (!(max > min)) {
                var values = points.map(function (p) { return p[1]; });
                min = Math.min.apply(null, values); max = Math.max.apply(null, values);
                if (max === min) { max = min + 1; }
            }
            var span = Math.max(1, t.range[1] - t.range[0]);
            line.setAttribute("points", points.map(function (p) {
                return ((p[0] - t.range[0]) / span * 1000).toFixed(1) + "," + (100 - (p[1] - min) / (max - min) * 100).toFixed(1);
            }).join(" "));
        });
        t.querySelector(".trend-range").textContent = new Date(t.range[0]).toISOString().substring(0, 16) + " - " + new Date(t.range[1]).toISOString().substring(0, 16);
    }

    function poll() {
        fetch(location.origin + "/signalr/poll?connectionId=" + connectionId, { credentials: "same-origin" })
            .then(function (r) { return r.json(); })
            .then(function (messages) {
                messages.forEach(function (m) {
                    if (handlers[m.Method]) { handlers[m.Method].apply(null, m.Args); }
                });
                if (messages.length) { lastMessage = Date.now(); }
                each(".live-indicator", function (el) { el.classList.toggle("live", Date.now() - lastMessage < 5000); });
            })
            .catch(function () { });
    }

    document.addEventListener("click", function (e) {
        var link = e.target.closest("[data-code]");
        if (link && link.tagName === "A") { e.preventDefault(); open(link.dataset.code); }
    });
    if (area.dataset.default) { open(area.dataset.default); }
    setInterval(poll, 1000);
})();

// Login page: gets the server's random number over a web socket ("random" -> "rnd:<n>:<endpoint>"), then posts
// uname, pswencm = MD5(MD5(password) + random number) and browser ("name_version") to /login. The users file keeps
// MD5(password), as the Manager writes it and the Monitor sends it.
var rnd = null;
var rndSocket = null;

function browserName() {
    var ua = navigator.userAgent;
    var m;
    if ((m = ua.match(/Edg(?:e|A|iOS)?\/(\d+)/))) return 'ms edge_' + m[1];
    if ((m = ua.match(/(?:MSIE |Trident\/.*rv:)(\d+)/))) return 'explorer_' + m[1];
    if ((m = ua.match(/Firefox\/(\d+)/))) return 'firefox_' + m[1];
    if ((m = ua.match(/Chrome\/(\d+)/))) return 'chrome_' + m[1];
    if ((m = ua.match(/Version\/(\d+).*Safari/))) return 'safari_' + m[1];
    return 'other_0';
}

window.onload = function () {
    rndSocket = new WebSocket((location.protocol === 'https:' ? 'wss://' : 'ws://') + location.host + '/logrnd');
    rndSocket.onopen = function () {
        rndSocket.send('random');
    };
    rndSocket.onmessage = function (e) {
        if (typeof e.data === 'string' && e.data.indexOf('rnd:') === 0) {
            rnd = e.data.split(':')[1];
            document.getElementById('signin').disabled = false;
        }
    };
    rndSocket.onerror = function () {
        document.getElementById('status').textContent = 'The server cannot be reached.';
    };
};

function login(form) {
    if (rnd === null) return false;
    form.elements.pswencm.value = md5(md5(document.getElementById('psw').value) + rnd);
    form.elements.browser.value = browserName();
    // The server answers a login only when no web socket is open, so this one is closed first.
    if (rndSocket.readyState === WebSocket.CLOSED) {
        form.submit();
    } else {
        rndSocket.onclose = function () {
            form.submit();
        };
        rndSocket.close();
    }
    return false;
}

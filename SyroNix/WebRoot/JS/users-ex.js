// Settings page: talks to the server over a web socket (saves the Config file as "settingsfile<xml>" or
// "accountsfile<xml>") and over HTTP (restart, sign out).
var confSocket = null;

window.addEventListener('load', function () {
    confSocket = new WebSocket((location.protocol === 'https:' ? 'wss://' : 'ws://') + location.host + '/setuplongtimeconnection');
    confSocket.onmessage = function (e) {
        if (typeof e.data !== 'string') return;
        if (e.data === 'youareforcebanned') {
            location.href = '/';
        } else if (e.data.indexOf('settingsAck') === 0 || e.data.indexOf('accountsAck') === 0) {
            document.getElementById('answer').textContent = e.data.substring('settingsAck'.length);
        }
    };
});

function saveConfig() {
    var name = document.getElementById('configfile').value;
    confSocket.send(name + 'file' + document.getElementById('configtext').value);
}

function restartService() {
    var request = new XMLHttpRequest();
    request.open('GET', '/restartservice');
    request.onload = function () {
        document.getElementById('answer').textContent = request.responseText;
    };
    request.send();
}

function signOut() {
    var request = new XMLHttpRequest();
    request.open('GET', '/SignOut');
    request.onloadend = function () {
        location.href = '/';
    };
    request.send();
}

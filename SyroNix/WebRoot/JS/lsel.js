// Settings page: loads the Config file chosen in the list (settings or accounts) into the text box.
function loadConfig() {
    var name = document.getElementById('configfile').value;
    var request = new XMLHttpRequest();
    request.open('GET', '/Config/' + name + '.xml');
    request.onload = function () {
        document.getElementById('configtext').value = request.status === 200 ? request.responseText : '';
        document.getElementById('answer').textContent = request.status === 200 ? '' : 'Cannot read ' + name + '.xml';
    };
    request.send();
}

window.addEventListener('load', loadConfig);

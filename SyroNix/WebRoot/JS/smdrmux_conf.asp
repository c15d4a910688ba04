<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8">
<title>SyroNix settings</title>
<link rel="stylesheet" href="/CSS/smdrmux.css">
<script src="/JS/lsel.js"></script>
<script src="/JS/users-ex.js"></script>
</head>
<body>
<h1>SyroNix</h1>
<p>
<select id="configfile" onchange="loadConfig()">
<option value="settings">Settings</option>
<option value="accounts">Accounts</option>
</select>
<button onclick="saveConfig()">Save</button>
<button onclick="restartService()">Restart service</button>
<button onclick="signOut()">Sign out</button>
</p>
<p><textarea id="configtext" rows="30" cols="100"></textarea></p>
<p id="answer"></p>
</body>
</html>

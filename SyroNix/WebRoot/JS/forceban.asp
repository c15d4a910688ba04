<!DOCTYPE html>
<html>
<head>
<meta charset="utf-8">
<title>SyroNix</title>
</head>
<body>
<h1>SyroNix</h1>
<p>Another user controls the system now.</p>
<p><a href="/forcebanconfirmed">Disconnect that user</a> and sign in again, or <a href="/">go back</a>.</p>
</body>
</html>

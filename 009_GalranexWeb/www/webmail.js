// Shared helpers of the webmail pages: JSON calls to the /auth/ routes and the page messages.
function $(id) { return document.getElementById(id); }

function getJSON(url) {
  return fetch(url, { credentials: 'same-origin' }).then(function (r) { return r.json(); });
}

function postJSON(url, fields) {
  return fetch(url, { method: 'POST', credentials: 'same-origin', body: new URLSearchParams(fields) })
    .then(function (r) { return r.json(); });
}

// Shows the reply's text in #message (red on error) and returns whether it succeeded
function showReply(reply) {
  var ok = reply.status === 'success';
  showMessage(reply.data, !ok);
  return ok;
}

function showMessage(text, isError) {
  var m = $('message');
  if (m) { m.textContent = text || ''; m.className = isError ? 'error' : 'info'; }
}

// User name, version and the messages the last request left in the session
function loadPageInfo() {
  return getJSON('/auth/pageinfo').then(function (info) {
    if ($('username')) $('username').textContent = info.username || '';
    if ($('version')) $('version').textContent = info.version || '';
    if (info.errormessage) showMessage(info.errormessage, true);
    else if (info.infomessage) showMessage(info.infomessage, false);
  });
}

function fillFolders(select, folders, selected) {
  select.innerHTML = '';
  folders.forEach(function (f) {
    var o = document.createElement('option');
    o.value = f; o.textContent = f;
    if (selected && f.toLowerCase() === selected.toLowerCase()) o.selected = true;
    select.appendChild(o);
  });
}

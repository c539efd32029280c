// The pages' shared script. It sends a page's action forms and links, those addressed to /action/
// or /export/ (an address with no view, so the action's headers survive), and shows the answer on
// the page: its Content-Type, ErrorRow and ErrorColumn when present, and the body the action
// writes. An answered file name (application/x-iosinspector-filename) is fetched from the
// Download view and saved. Attributes of a form or link:
//   data-target="name"   the checked boxes whose name begins with name are sent as target, joined by ";"
//   data-devices="name"  the devices of the answer become boxes named name in the element of that id
//   data-fill="name"     the answer fills the field of that name
//   data-reload          the page reloads afterwards and shows the answer again
(function () {
  function show(text) {
    var box = document.getElementById('answer');
    if (!box) {
      box = document.createElement('pre');
      box.id = 'answer';
      document.body.insertBefore(box, document.body.firstChild);
    }
    box.textContent = text;
  }

  // Mono's HttpListener refuses all but ASCII in the Content-Disposition header, so the address
  // names the file in ASCII and the saved file takes the answered name.
  function save(name) {
    fetch('/Download/' + encodeURIComponent(name.replace(/[^ -~]/g, '_')) + '?controller=ExportAll&action=Download').then(function (res) {
      return res.blob();
    }).then(function (blob) {
      var link = document.createElement('a');
      link.href = URL.createObjectURL(blob);
      link.download = name;
      document.body.appendChild(link);
      link.click();
      link.remove();
    });
  }

  function devices(xml, name) {
    var place = document.getElementById(name);
    var list = new DOMParser().parseFromString(xml, 'application/xml').getElementsByTagName('Device');
    place.textContent = '';
    for (var i = 0; i < list.length; i++) {
      var label = document.createElement('label');
      var box = document.createElement('input');
      box.type = 'checkbox';
      box.name = name;
      box.value = list[i].getElementsByTagName('DeviceIdentifier')[0].textContent;
      label.appendChild(box);
      label.appendChild(document.createTextNode(list[i].getElementsByTagName('DeviceName')[0].textContent + ' '));
      place.appendChild(label);
    }
  }

  function run(control, url, body) {
    fetch(url, body ? { method: 'POST', body: body } : {}).then(function (res) {
      return res.text().then(function (text) {
        var type = res.headers.get('Content-Type');
        var answer = type || '(Content-Type なし)';
        ['ErrorRow', 'ErrorColumn'].forEach(function (name) {
          if (res.headers.get(name) !== null) answer += ' ' + name + ': ' + res.headers.get(name);
        });
        if (text) answer += '\n' + text;
        if (type && type.split(';')[0] === 'application/x-iosinspector-filename') save(text);
        if (control.dataset.devices) devices(text, control.dataset.devices);
        if (control.dataset.fill && text) document.getElementsByName(control.dataset.fill)[0].value = text;
        if (control.hasAttribute('data-reload')) {
          sessionStorage.setItem('answer', answer);
          location.reload();
        } else {
          show(answer);
        }
      });
    });
  }

  function isAction(url) {
    return url.origin === location.origin && /^\/(action|export)\//.test(url.pathname);
  }

  document.addEventListener('click', function (e) {
    var link = e.target.closest('a[href]');
    if (!link || !isAction(new URL(link.href))) return;
    e.preventDefault();
    run(link, link.href);
  });

  document.addEventListener('submit', function (e) {
    var form = e.target;
    // form.action would be the form's field named action
    var url = new URL(form.getAttribute('action'), location.href);
    if (!isAction(url)) return;
    e.preventDefault();
    var data = new FormData(form);
    if (form.dataset.target) {
      var boxes = document.querySelectorAll('input[name^="' + form.dataset.target + '"]:checked');
      data.set('target', Array.prototype.map.call(boxes, function (box) { return box.value; }).join(';'));
    }
    if (form.method === 'get') {
      run(form, url.pathname + '?' + new URLSearchParams(data));
    } else {
      run(form, url.pathname, new URLSearchParams(data));
    }
  });

  // the box "checkall" of the current mail list (CurrentMailList) checks or clears every address
  window.checkAll = function () {
    var all = document.getElementsByName('checkall')[0].checked;
    Array.prototype.forEach.call(document.getElementsByName('mail'), function (box) { box.checked = all; });
  };

  var kept = sessionStorage.getItem('answer');
  if (kept !== null) {
    sessionStorage.removeItem('answer');
    show(kept);
  }
})();

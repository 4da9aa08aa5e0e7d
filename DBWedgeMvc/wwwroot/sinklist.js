// The endpoint list page: fills the _SinkList view from /api/sinks and works its controls.
(function () {
  'use strict';

  var list = document.querySelector('#sinks .sink-list');
  var sinks = {};
  var fields = {
    'sink-name': 'Name', 'sink-connectionString': 'ConnectionString', 'sink-sqlStatement': 'SQLStatement',
    'sink-comments': 'Comments', 'sink-supportedActions': 'SupportedActions', 'sink-script': 'Script'
  };

  function call(method, url, body) {
    return fetch(url, {
      method: method,
      headers: { 'Content-Type': 'application/json' },
      body: body === undefined ? undefined : JSON.stringify(body)
    }).then(function (response) { return response.json(); });
  }

  function templateFor(sink) {
    if (sink.Id === 'defaultSinkGroup') { return 'sink_template_defaultGroup'; }
    return { ODBC: 'sink_template_odbc', SCRIPT: 'sink_template_script', GROUP: 'sink_template_group' }[sink.Type];
  }

  function render(all) {
    sinks = {};
    list.innerHTML = '';
    all.forEach(function (sink) {
      var template = document.getElementById(templateFor(sink));
      if (!template) { return; }
      var element = template.content.firstElementChild.cloneNode(true);
      element.id = sink.Id;
      sinks[sink.Id] = sink;
      Object.keys(fields).forEach(function (name) {
        var input = element.querySelector('.' + name);
        if (input) { input.value = sink[fields[name]] || ''; }
      });
      element.classList.toggle('paused', sink.IsPaused);
      var fileLocation = element.querySelector('.fileLocation');
      if (fileLocation) {
        fileLocation.setAttribute('data-filelocation', sink.FileLocation || '');
        fileLocation.style.display = sink.FileLocation ? '' : 'none';
      }
      list.appendChild(element);
    });
    document.querySelector('#sinks .configured').style.display = all.length ? '' : 'none';
    document.querySelector('#sinks .not-configured').style.display = all.length ? 'none' : '';
    return showErrors();
  }

  function load() { return call('GET', '/api/sinks').then(render); }

  function showErrors() {
    return call('GET', '/api/errors').then(function (errors) {
      list.querySelectorAll('.error').forEach(function (box) {
        var message = errors[box.closest('[id]').id] || '';
        box.textContent = message;
        box.parentElement.classList.toggle('has-error', message !== '');
      });
    });
  }

  function open(id) { document.getElementById(id).classList.add('open'); }

  function add(type) {
    document.getElementById('sinkTypeContainer').classList.remove('open');
    return call('POST', '/api/sinks', { Type: type, Name: '' }).then(load);
  }

  function order() {
    return Array.prototype.map.call(list.children, function (element) { return sinks[element.id]; });
  }

  function removeGroupWithEndpoints(element) {
    var ids = [element.id];
    for (var next = element.nextElementSibling; next && !next.classList.contains('sinkGroup'); next = next.nextElementSibling) {
      ids.push(next.id);
    }
    return call('PUT', '/api/sinks', order().filter(function (sink) { return ids.indexOf(sink.Id) < 0; })).then(render);
  }

  document.querySelector('#sinks .add-sink').addEventListener('click', function () { open('sinkTypeContainer'); });
  document.querySelector('.add-sink-odbc').addEventListener('click', function () { add('ODBC'); });
  document.querySelector('.add-sink-script').addEventListener('click', function () { add('SCRIPT'); });
  document.querySelector('.add-sink-group').addEventListener('click', function () { add('GROUP'); });
  document.querySelectorAll('.notificationClose').forEach(function (close) {
    close.addEventListener('click', function () { close.closest('.notification').classList.remove('open'); });
  });
  document.querySelector('#fileLocationContainer .clipboard').addEventListener('click', function () {
    var input = document.getElementById('fileLocation');
    input.select();
    var byCommand = function () { return document.execCommand('copy'); };
    var copied = navigator.clipboard ? navigator.clipboard.writeText(input.value).catch(byCommand) : Promise.resolve(byCommand());
    copied.then(function () { document.querySelector('#fileLocationContainer .clipboard-success').classList.add('shown'); });
  });

  list.addEventListener('change', function (event) {
    var element = event.target.closest('[id]');
    var sink = sinks[element.id];
    Object.keys(fields).forEach(function (name) {
      var input = element.querySelector('.' + name);
      if (input) { sink[fields[name]] = input.value; }
    });
    call('POST', '/api/sinks', sink);
  });

  list.addEventListener('click', function (event) {
    var control = event.target.closest('a');
    if (!control) { return; }
    var element = control.closest('[id]');
    var id = encodeURIComponent(element.id);
    if (control.classList.contains('expand')) {
      element.classList.toggle('expanded');
    } else if (control.classList.contains('pause')) {
      call('POST', '/api/sinks/' + id + (sinks[element.id].IsPaused ? '/resume' : '/pause')).then(render);
    } else if (control.classList.contains('remove')) {
      element.classList.add('removing');
    } else if (control.classList.contains('cancel')) {
      element.classList.remove('removing');
    } else if (control.classList.contains('confirm')) {
      call('DELETE', '/api/sinks/' + id).then(render);
    } else if (control.classList.contains('confirm-all')) {
      removeGroupWithEndpoints(element);
    } else if (control.classList.contains('clear')) {
      call('DELETE', '/api/errors/' + id).then(showErrors);
    } else if (control.classList.contains('fileLocation')) {
      document.getElementById('fileLocation').value = control.getAttribute('data-filelocation');
      document.querySelector('#fileLocationContainer .clipboard-success').classList.remove('shown');
      open('fileLocationContainer');
    }
  });

  // The move handle drags an entry to another place; the new order is saved.
  var dragged = null;
  list.addEventListener('mousedown', function (event) {
    var element = event.target.closest('[id]');
    if (element) { element.draggable = event.target.classList.contains('moveHandle'); }
  });
  list.addEventListener('dragstart', function (event) {
    dragged = event.target;
    event.dataTransfer.setData('text/plain', dragged.id);
  });
  list.addEventListener('dragover', function (event) { event.preventDefault(); });
  list.addEventListener('drop', function (event) {
    event.preventDefault();
    var target = event.target.closest('.sink-list > [id]');
    if (!dragged || !target || target === dragged) { return; }
    var after = event.clientY > target.getBoundingClientRect().top + target.offsetHeight / 2;
    list.insertBefore(dragged, after ? target.nextElementSibling : target);
    dragged.draggable = false;
    dragged = null;
    call('PUT', '/api/sinks', order()).then(render);
  });

  load();
  setInterval(showErrors, 3000);
})();

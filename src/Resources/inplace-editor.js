// LanvoLin's in-place editor. PresenterForm runs this whole file in the page it shows each time the
// editor is turned on; the page talks back through WebView2's window.chrome.webview.postMessage.
(() => {
  if (window.zensatraEditor) {
    window.zensatraEditor.enable();
    return;
  }

  const textSelector = 'h1,h2,h3,h4,h5,h6,p,li,blockquote,figcaption,.caption';
  const marker = 'data-zensatra-edit';
  const post = message => window.chrome?.webview?.postMessage(message);
  let active = false;

  const bar = document.createElement('div');
  bar.id = 'zensatra-editor-bar';
  bar.style.cssText = 'position:fixed;top:10px;right:10px;z-index:2147483647;display:flex;gap:8px;align-items:center;' +
    'padding:8px 10px;background:#081827;color:#eef7ff;border:1px solid #3b779d;border-radius:8px;font:14px Segoe UI,Arial,sans-serif';
  const status = document.createElement('span');
  status.setAttribute('role', 'status');

  function button(label, action) {
    const element = document.createElement('button');
    element.type = 'button';
    element.textContent = label;
    element.addEventListener('click', action);
    bar.appendChild(element);
  }

  function showStatus(message, isError) {
    status.textContent = message;
    status.style.color = isError ? '#ff9b9b' : '#8ed8ff';
  }

  function unmark(root) {
    root.querySelectorAll('[' + marker + ']').forEach(element => {
      element.removeAttribute('contenteditable');
      element.removeAttribute(marker);
    });
  }

  /** The document as it is to be saved: with its doctype, without the bar and the editing attributes. */
  function savedHtml() {
    const copy = document.documentElement.cloneNode(true);
    copy.querySelectorAll('#' + bar.id).forEach(element => element.remove());
    unmark(copy);
    const doctype = document.doctype ? new XMLSerializer().serializeToString(document.doctype) + '\n' : '';
    return doctype + copy.outerHTML;
  }

  function enable() {
    active = true;
    document.querySelectorAll(textSelector).forEach(element => {
      element.setAttribute(marker, '');
      element.setAttribute('contenteditable', 'true');
    });
    document.body.appendChild(bar);
    showStatus('Bearbeitungsmodus: Texte direkt anklicken und ändern.', false);
  }

  function disable() {
    active = false;
    unmark(document);
    bar.remove();
    post({ type: 'editor-closed' });
  }

  button('Speichern', () => {
    showStatus('Wird gespeichert …', false);
    post({ type: 'save-presentation', html: savedHtml() });
  });
  button('Bild einfügen', () => post({ type: 'choose-media', kind: 'image' }));
  button('Video einfügen', () => post({ type: 'choose-media', kind: 'video' }));
  button('Schließen', disable);
  bar.appendChild(status);

  // Keys typed into edited text or the bar stay there; presenter.js would turn the slides on them.
  document.addEventListener('keydown', event => {
    if (active && event.target.closest?.('[' + marker + '],#' + bar.id)) event.stopPropagation();
  });

  window.zensatraEditorInsertMedia = (kind, path) => {
    const isVideo = kind === 'video';
    const media = document.createElement(isVideo ? 'video' : 'img');
    media.setAttribute('src', path);
    if (isVideo) media.setAttribute('controls', '');
    else media.setAttribute('alt', '');
    (document.querySelector('.slide.is-active') || document.body).appendChild(media);
    showStatus((isVideo ? 'Video' : 'Bild') + ' eingefügt; mit „Speichern“ sichern.', false);
  };

  window.zensatraEditorHostResult = (kind, message) => showStatus(message, kind === 'error');

  window.zensatraEditor = {
    enable,
    toggle: () => (active ? disable() : enable()),
    selfTest: () => {
      const html = savedHtml();
      const result = {
        active,
        bars: document.querySelectorAll('#' + bar.id).length,
        editableElements: document.querySelectorAll('[' + marker + '][contenteditable="true"]').length,
        cleanSave: !html.includes(bar.id) && !html.includes(marker)
      };
      result.ok = result.active && result.bars === 1 && result.editableElements > 0 && result.cleanSave;
      return result;
    }
  };

  enable();
})();

// The in-place editor script as the built program ships it, in the presentation that the built
// LanvoLin.exe renders with --self-test, with a window.chrome.webview that records what is posted.
import { test } from 'node:test';
import assert from 'node:assert/strict';
import { execFileSync } from 'node:child_process';
import { mkdtempSync, readFileSync } from 'node:fs';
import { tmpdir } from 'node:os';
import { join } from 'node:path';
import { JSDOM } from 'jsdom';

const program = new URL('../src/bin/Debug/net48/', import.meta.url).pathname;
const project = mkdtempSync(join(tmpdir(), 'lanvolin-editor-'));
execFileSync('mono', [join(program, 'LanvoLin.exe'), '--self-test', project]);
const editorScript = readFileSync(join(program, 'Resources', 'inplace-editor.js'), 'utf8');

function openEditor() {
  const dom = new JSDOM(readFileSync(join(project, 'index.html'), 'utf8'), { url: 'https://gva.local/index.html', runScripts: 'outside-only' });
  const { window } = dom;
  const posted = [];
  window.chrome = { webview: { postMessage: message => posted.push(JSON.parse(JSON.stringify(message))) } };
  window.eval(readFileSync(join(project, 'presenter.js'), 'utf8'));
  window.eval(editorScript);
  const bar = () => window.document.querySelectorAll('#zensatra-editor-bar');
  const click = label => [...bar()[0].querySelectorAll('button')].find(button => button.textContent === label).click();
  return { window, document: window.document, posted, bar, click };
}

test('selfTest reports the editor on', () => {
  const { window } = openEditor();
  assert.equal(window.zensatraEditor.selfTest().ok, true);
});

test('Speichern posts the edited page without the bar or the editing attributes', () => {
  const { document, posted, click } = openEditor();
  document.querySelector('h1').textContent = 'Neue Kopfzeile';
  click('Speichern');

  const { type, html } = posted.at(-1);
  assert.equal(type, 'save-presentation');
  assert.match(html, /^<!DOCTYPE html>/);
  assert.ok(html.includes('<h1>Neue Kopfzeile</h1>'));
  assert.ok(!html.includes('zensatra-editor-bar') && !html.includes('contenteditable') && !html.includes('data-zensatra-edit'));
});

test('inserted media goes into the slide being shown', () => {
  const { window, document } = openEditor();
  window.zensatraEditorInsertMedia('image', 'assets/bild.png');
  assert.ok(document.querySelector('.slide.is-active img[src="assets/bild.png"]'));
});

test('toggle turns the editor off and posts editor-closed; a second run keeps one bar', () => {
  const { window, document, posted, bar } = openEditor();
  window.zensatraEditor.toggle();
  assert.deepEqual(posted.at(-1), { type: 'editor-closed' });
  assert.equal(bar().length, 0);
  assert.equal(document.querySelectorAll('[contenteditable]').length, 0);

  window.eval(editorScript);
  window.eval(editorScript);
  assert.equal(bar().length, 1);
  assert.equal(window.zensatraEditor.selfTest().ok, true);
});

test('keys typed into edited text do not turn the slide', () => {
  const { window, document } = openEditor();
  const press = target => target.dispatchEvent(new window.KeyboardEvent('keydown', { key: 'ArrowRight', bubbles: true }));
  const activeTitle = () => document.querySelector('.slide.is-active').dataset.title;

  press(document.querySelector('.slide.is-active h2'));
  assert.equal(activeTitle(), 'Textfolie');
  press(document.body);
  assert.equal(activeTitle(), 'Bildfolie');
});

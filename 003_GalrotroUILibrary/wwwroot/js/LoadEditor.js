// The editor configuration object the question pages name (JsConfSrc="configuration"). The TinyMCE.Blazor stand-in
// edits through Radzen's RadzenHtmlEditor, which needs no configuration; the object stays for the pages that name it.
window.configuration = {
    menubar: false,
    plugins: "lists table charmap",
    toolbar: "undo redo | bold italic underline | subscript superscript | bullist numlist | table charmap"
};

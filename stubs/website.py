# Stand-in for the website: serves FOLDER on PORT and keeps the chat in memory.
import http.server, os, sys, urllib.parse

nachrichten = []


class Seite(http.server.SimpleHTTPRequestHandler):
    def do_GET(self):
        teile = urllib.parse.urlsplit(self.path)
        if teile.path != '/chat':
            return super().do_GET()
        frage = urllib.parse.parse_qs(teile.query)
        if 'text' in frage:
            nachrichten.append(frage['name'][0] + ': ' + frage['text'][0])
        self.send_response(200)
        self.end_headers()
        self.wfile.write(''.join(n + '\n' for n in nachrichten[int(frage['seit'][0]):]).encode())


os.chdir(sys.argv[1])
http.server.ThreadingHTTPServer(('localhost', int(sys.argv[2])), Seite).serve_forever()

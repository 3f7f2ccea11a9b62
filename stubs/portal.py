# Stand-in for the uploader portal's three PHP pages: not the portal, a small working replacement
# written from uvrloader's calls, on 127.0.0.1:8088. Accounts and environments come from seed.tsv
# beside it; item kits live in memory while it runs.
import os
from http.server import BaseHTTPRequestHandler, HTTPServer
from urllib.parse import parse_qs

accounts = {}  # username: (account id, password, nickname)
environments = []  # [environment id, name, account id (-1 for a public one)]
for line in open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "seed.tsv")):
    fields = line.rstrip("\n").split("\t")
    if fields[0] == "account":
        accounts[fields[2]] = (fields[1], fields[3], fields[4])
    elif fields[0] == "environment":
        environments.append(fields[1:4])
kits = []  # [kit id, owner id, kit name, item names]


# the account id, nickname and environments (the public ones and the account's own) of a user
def loginuload(form):
    account = accounts.get(form["username"])
    if account is None:
        return "1\tno such user"
    if account[1] != form["password"]:
        return "2\twrong password"
    listed = [e for e in environments if e[2] in ("-1", account[0])]
    return "\t".join(["0", account[0], account[2], str(len(listed))] + [f for e in listed for f in e])


# records an item in the account's kit of that name, creating the kit when it is new
def uvraddutopianitemkits(form):
    kit = next((k for k in kits if k[1] == form["accountid"] and k[2] == form["kitsname"]), None)
    if kit is None:
        kit = [str(len(kits) + 1), form["accountid"], form["kitsname"], []]
        kits.append(kit)
    kit[3].append(form["itemname"])
    return "0\t" + kit[0]


# the id and name of each kit of an owner
def uvrgetutopianitemkits(form):
    owned = [k for k in kits if k[1] == form["ownerid"]]
    return "\t".join(["0", str(len(owned))] + [f for k in owned for f in (k[0], k[2])])


pages = {"/" + page.__name__ + ".php": page for page in (loginuload, uvraddutopianitemkits, uvrgetutopianitemkits)}


class portal(BaseHTTPRequestHandler):
    def do_POST(self):
        body = self.rfile.read(int(self.headers["Content-Length"])).decode()
        form = {name: values[0] for name, values in parse_qs(body).items()}
        answer = pages[self.path](form).encode()
        self.send_response(200)
        self.send_header("Content-Type", "text/plain")
        self.send_header("Content-Length", str(len(answer)))
        self.send_header("Connection", "close")
        self.end_headers()
        self.wfile.write(answer)


HTTPServer(("127.0.0.1", 8088), portal).serve_forever()

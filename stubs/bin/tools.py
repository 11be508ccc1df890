#!/usr/bin/env python3
"""Stand-in for the package tools that this machine lacks or cannot feed from a registry
(mvn, gradle, bower, composer, sbt, pip with pipdeptree). Each answers the invocations that
Peldera.SourceResolver's services make, in the tool's own output format, computed from the
manifest in the working directory; the children of each package come from stubs/packages.json,
as does the version that a range in a manifest resolves to. A malformed manifest fails with exit
code 1, as the real tool would."""
import json, os, re, sys, tempfile
import xml.etree.ElementTree as ET

DATA = json.load(open(os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'packages.json')))


def fail(message):
    sys.stderr.write(message + '\n')
    sys.exit(1)


def children(ecosystem, name, version):
    return [tuple(c.split(' ')) for c in DATA.get(ecosystem, {}).get(name + ' ' + version, [])]


def known_version(ecosystem, name, requested):
    for key in DATA.get(ecosystem, {}):
        if key.split(' ')[0] == name:
            return key.split(' ')[1]
    return requested


def requested_version(ecosystem, name, requested):
    """An exact version is kept as written; a range takes the table's version of the name."""
    return known_version(ecosystem, name, clean(requested)) if re.search(r'[\^~<>*]', requested) else requested


def text_tree(kids, roots, branch, last, pipe, space, line):
    """Lines of a tree drawn with the tool's marks; kids(name, version) gives a node's children
    and line(prefix, name, version) formats one."""
    out = []

    def walk(nodes, indent, seen):
        for i, (name, version) in enumerate(nodes):
            is_last = i == len(nodes) - 1
            out.append(line(indent + (last if is_last else branch), name, version))
            if (name, version) not in seen:
                walk(kids(name, version), indent + (space if is_last else pipe), seen | {(name, version)})
    walk(roots, '', set())
    return out


def mvn(args):
    if '--version' in args:
        return print('Apache Maven 3.8.7 (stand-in)')
    try:
        root = ET.parse('pom.xml').getroot()
    except (ET.ParseError, OSError) as e:
        fail('[ERROR] Non-parseable POM: %s' % e)
    ns = {'m': root.tag[1:root.tag.index('}')]} if root.tag.startswith('{') else {'m': ''}
    q = (lambda tag: 'm:' + tag) if ns['m'] else (lambda tag: tag)
    get = lambda el, tag: (el.findtext(q(tag), default='', namespaces=ns) or '').strip()
    # ${name} is filled from <properties> and ${project.version}, as Maven interpolates the pom.
    properties = {p.tag.split('}')[-1]: (p.text or '').strip() for p in root.findall(q('properties') + '/*', ns)}
    properties['project.version'] = get(root, 'version')
    fill = lambda text: re.sub(r'\$\{([^}]+)\}', lambda m: properties.get(m.group(1), m.group(0)), text)
    deps = [(fill(get(d, 'groupId')) + ':' + fill(get(d, 'artifactId')), fill(get(d, 'version')))
            for d in root.findall('%s/%s' % (q('dependencies'), q('dependency')), ns)]
    lines = [get(root, 'groupId') + ':' + get(root, 'artifactId') + ':jar:' + get(root, 'version')]
    lines += text_tree(lambda n, v: children('maven', n, v), deps, '+- ', '\\- ', '|  ', '   ', lambda p, n, v: '%s%s:jar:%s:compile' % (p, n, v))
    output = next(a.split('=', 1)[1] for a in args if a.startswith('-DoutputFile='))
    open(output, 'w').write('\n'.join(lines) + '\n')


def gradle_deps(module):
    """The dependencies of a module's build.gradle, else its build.gradle.kts; a project
    dependency is the node ('project :name', None)."""
    build_file = os.path.join(module.replace(':', '/'), 'build.gradle')
    build_file += '' if os.path.exists(build_file) else '.kts'
    try:
        text = open(build_file).read()
    except OSError:
        fail("Project directory '%s' does not exist." % os.path.dirname(build_file))
    if text.count('{') != text.count('}'):
        fail('Could not compile build file %s' % build_file)
    found = re.findall(r"(?:implementation|api|compile|runtimeOnly)\s*\(?\s*(?:['\"]([^'\":]+:[^'\":]+:[^'\"]+)['\"]|project\s*\(\s*['\"]:?([^'\"]+)['\"])", text)
    return [tuple(coordinates.rsplit(':', 1)) if coordinates else ('project :' + project, None) for coordinates, project in found]


def gradle_kids(name, version):
    return gradle_deps(name[len('project :'):]) if version is None else children('maven', name, version)


def gradle(args):
    if '--version' in args:
        return print('Gradle 8.5 (stand-in)')
    task = next(a for a in args if a.endswith('dependencies') or a == 'wrapper')
    if task == 'wrapper':
        return
    module = task[1:-len(':dependencies')] if task.startswith(':') else '.'
    deps = gradle_deps(module)
    print('\nruntimeClasspath - Runtime classpath of source set \'main\'.')
    line = lambda p, n, v: p + n + (':' + v if v else '')
    print('\n'.join(text_tree(gradle_kids, deps, '+--- ', '\\--- ', '|    ', '     ', line)) or 'No dependencies')


def read_json(path):
    try:
        return json.load(open(path))
    except (ValueError, OSError) as e:
        fail('Malformed %s: %s' % (path, e))


def clean(version):
    return re.sub(r'^[\^~>=<v* ]+', '', version).split(' ')[0] or '1.0.0'


def bower(args):
    if '--version' in args:
        return print('1.8.14')
    manifest = read_json('bower.json')
    if 'list' not in args:
        return
    deps = [(n, requested_version('bower', n, v)) for n, v in manifest.get('dependencies', {}).items()]
    print('bower check-new     Checking for new versions of the project dependencies...')
    print('%s#%s %s' % (manifest.get('name', 'project'), manifest.get('version', '0.0.0'), os.getcwd()))

    def line(prefix, name, version):
        has_children = bool(children('bower', name, version))
        return prefix[:-1] + ('┬ ' if has_children else '─ ') + name + '#' + version
    print('\n'.join(text_tree(lambda n, v: children('bower', n, v), deps, '├──', '└──', '│ ', '  ', line)))


def composer(args):
    if '--version' in args:
        return print('Composer version 2.6.6 (stand-in)')
    installed_file = os.path.join('vendor', 'composer', 'installed.json')
    if 'install' in args:
        # Records the packages that composer.json requires; their children come from the table.
        manifest = read_json('composer.json')
        sections = {s: [(n, requested_version('composer', n, v)) for n, v in manifest.get(s, {}).items()
                        if n != 'php' and not n.startswith('ext-')] for s in ('require', 'require-dev')}
        os.makedirs(os.path.dirname(installed_file), exist_ok=True)
        return json.dump({'packages': [{'name': n, 'version': v} for s in sections.values() for n, v in s],
                          'dev-package-names': [n for n, _ in sections['require-dev']]}, open(installed_file, 'w'))
    if not os.path.exists(installed_file):
        sys.stderr.write('No dependencies installed. Try running composer install or update.\n')
        return print(json.dumps({'installed': []}))
    state = read_json(installed_file)
    roots = [(p['name'], p['version']) for p in state['packages'] if '--no-dev' not in args or p['name'] not in state['dev-package-names']]

    def node(name, version, seen):
        kids = [] if (name, version) in seen else children('composer', name, version)
        return {'name': name, 'version': version, 'requires': [node(n, v, seen | {(name, version)}) for n, v in kids]}
    if '--tree' in args:
        installed = [dict(node(n, v, set()), description='') for n, v in roots]
    else:
        flat = {}

        def collect(name, version):
            if name not in flat:
                flat[name] = version
                for n, v in children('composer', name, version):
                    collect(n, v)
        for n, v in roots:
            collect(n, v)
        installed = [{'name': n, 'version': v, 'description': ''} for n, v in sorted(flat.items())]
    print(json.dumps({'installed': installed}))


def sbt(args):
    if '--script-version' in args:
        return print('1.9.7')
    try:
        text = open('build.sbt').read()
    except OSError:
        fail('[error] build.sbt not found')
    if text.count('(') != text.count(')') or text.count('"') % 2:
        fail('[error] build.sbt: syntax error')
    setting = lambda key, default: (re.findall(key + r'\s*:=\s*"([^"]+)"', text) or [default])[0]
    scala = '.'.join(setting('scalaVersion', '2.13.12').split('.')[:2])
    org, name, version = setting('organization', 'default'), setting('name', 'project'), setting('version', '0.1.0')
    # A dependency with a test configuration (% "test", % Test) stays out of the compile report.
    deps = [(g + ':' + a + ('_' + scala if sep == '%%' else ''), v)
            for g, sep, a, v, configuration in re.findall(r'"([^"]+)"\s*(%%?)\s*"([^"]+)"\s*%\s*"([^"]+)"(\s*%\s*"?\w*)?', text)
            if not configuration.strip('% "').lower().startswith('test')]
    report = ET.Element('ivy-report', version='1.0')
    ET.SubElement(report, 'info', organisation=org, module=name, revision=version, conf='compile')
    modules = ET.SubElement(report, 'dependencies')
    callers = {}

    def visit(dep, caller):
        first = dep not in callers
        callers.setdefault(dep, []).append(caller)
        if first:
            for child in children('sbt', *dep):
                visit(child, dep)
    for dep in deps:
        visit(dep, (org + ':' + name, version))
    for (full_name, rev), dep_callers in callers.items():
        group, artifact = full_name.split(':', 1)
        module = ET.SubElement(modules, 'module', organisation=group, name=artifact)
        revision = ET.SubElement(module, 'revision', name=rev)
        for caller_name, caller_rev in dep_callers:
            caller_group, caller_artifact = caller_name.split(':', 1)
            ET.SubElement(revision, 'caller', organisation=caller_group, name=caller_artifact, callerrev=caller_rev, rev=rev)
    folder = os.path.join('target', 'scala-' + scala, 'resolution-cache', 'reports')
    os.makedirs(folder, exist_ok=True)
    ET.ElementTree(report).write(os.path.join(folder, '%s-%s_%s-compile.xml' % (org, name, scala)))


def read_requirements(path):
    requirements = {}
    for raw in open(path):
        line = raw.split('#')[0].strip()
        if not line or line.startswith('-'):
            continue
        match = re.match(r'^([A-Za-z0-9._-]+)\s*(?:\[[^\]]*\])?\s*(?:==\s*([^\s;,]+)|[<>=!~].*)?\s*(?:;.*)?$', line)
        if not match:
            fail('ERROR: Invalid requirement: %r' % line)
        requirements[match.group(1).lower()] = match.group(2)
    return requirements


PIP_INSTALLED = os.path.join(tempfile.gettempdir(), 'stubs-pip-installed.json')


def pip_installed():
    """Name → version of what pip has installed, kept for pipdeptree as site-packages keeps it."""
    return json.load(open(PIP_INSTALLED)) if os.path.exists(PIP_INSTALLED) else {}


def pip(args):
    if '--version' in args:
        return print('pip 23.2.1 (stand-in)')
    if 'install' in args:
        installed = pip_installed()
        for name, pinned in read_requirements(args[args.index('-r') + 1]).items():
            version = pinned or known_version('pip', name, None)
            if version is None:
                fail('ERROR: Could not find a version that satisfies the requirement %s\n'
                     'ERROR: No matching distribution found for %s' % (name, name))
            installed[name] = version
        json.dump(installed, open(PIP_INSTALLED, 'w'))


def pipdeptree(args):
    if '--version' in args:
        return print('2.13.0')
    names = args[args.index('-p') + 1].split(',') if '-p' in args else []
    installed = pip_installed()
    for name in (n.lower() for n in names if n.lower() in installed):
        print('%s==%s' % (name, installed[name]))
        lines = text_tree(lambda n, v: children('pip', n, v), children('pip', name, installed[name]), '├── ', '└── ', '│   ', '    ',
                          lambda p, n, v: '%s%s [required: >=%s, installed: %s]' % (p, n, v, v))
        print('\n'.join(lines))


if __name__ == '__main__':
    sys.stdout.reconfigure(encoding='utf-8')
    tool = os.path.basename(sys.argv[1])
    {'mvn': mvn, 'gradle': gradle, 'bower': bower, 'composer': composer, 'sbt': sbt, 'pip': pip, 'pipdeptree': pipdeptree}[tool](sys.argv[2:])

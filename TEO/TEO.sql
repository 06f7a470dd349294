-- Server database of TEO (PostgreSQL, in place of SQL Server): companies, users and waiting mails
CREATE TABLE IF NOT EXISTS CLIENT (
    CLIENTID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    COMPANYKEY text NOT NULL,
    COMPANYPWD text NOT NULL DEFAULT ''
);

CREATE TABLE IF NOT EXISTS MUSER (
    MUSERID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    MID text NOT NULL,
    UID text NOT NULL,
    PWD text NOT NULL,
    FKCLIENT uuid,
    FIRSTLOGIN timestamp NOT NULL,
    USERTYPE integer NOT NULL DEFAULT 0
);

CREATE TABLE IF NOT EXISTS MESSAGE (
    MESSAGEID uuid PRIMARY KEY DEFAULT gen_random_uuid(),
    FKMUSER uuid NOT NULL,
    TRANSPORT integer NOT NULL DEFAULT 0,
    BODY bytea,
    UID text,
    SUBJECT text,
    PERMISSIONS integer
);

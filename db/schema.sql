-- Tables of the program's database, with only the columns that the server reads and writes.

create table CONFIG (
  GRP integer not null,
  SEQ integer not null,
  DATA1 varchar(100),
  primary key (GRP, SEQ)
);

create table MENULIST (
  IDMENULIST bigint not null primary key,
  DATA1 varchar(100)
);

create table FAMILY (
  IDFAMILY bigint not null primary key,
  DATA1 varchar(100)
);

-- DATA1 is 0 for a fixed product, any other value for a variable one. DATA2 is its name.
create table PRODUCT (
  IDPRODUCT bigint not null primary key,
  DATA1 smallint default 0 not null,
  DATA2 varchar(100),
  IDFAMILY bigint
);

-- DATA3 is the table text.
create table TICKETH (
  IDTICKETH bigint not null primary key,
  DATA3 varchar(100)
);

create table TICKETK (
  IDTICKETL bigint not null primary key,
  IDTICKETH bigint not null,
  IDKORDER integer,
  STATUS char(1),
  DATETIME timestamp,
  HIDE char(1) default 'F' not null
);
